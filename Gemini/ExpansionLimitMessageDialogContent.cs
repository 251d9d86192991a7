/*
 * Fills a dialog body with a shop item's name and an item icon built from its master item data.
 * The icon area is made visible only in the callback that ItemUtil runs once the shop item image
 * has loaded.
 */
using UnityEngine;

namespace Gemini
{
    public class ExpansionLimitMessageDialogContent : MonoBehaviour
    {
        [SerializeField] private UnityEngine.UI.Text itemName;
        [SerializeField] private GameObject itemIconArea;

        public void Show(GeServerAgent.Model.Entity.ViewModel.Shop.ShopItemEntity shopItem)
        {
            this.itemName.text = shopItem.ItemName;
            var masterItem = GeServerAgent.Model.Service.ItemService.Instance.GetMasterItem(shopItem.ItemType, shopItem.SubId, shopItem.Quantity);
            var itemIcon = SingletonMonoBehaviour<Gemini.Resource.Cache.CommonComponentPrefabCache>.Instance.MakeItemIcon(itemIconArea.transform, masterItem, false, true, null, true);
            ItemUtil.LoadShopItemImage(itemIcon.ItemImage, shopItem, () =>
            {
                this.itemIconArea.SetActive(true);
            });
        }
    }
}
