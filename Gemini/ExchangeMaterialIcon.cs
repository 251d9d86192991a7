/*
 * Shows one required material of an exchange: its amount text, a red warning when the player holds
 * less than the price, and an icon chosen by item type. ShopItemIcon reads IsSatisfied after
 * Initialize to decide whether the whole exchange button is locked.
 */
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.ViewModel.Shop;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.Define;
using Gemini.Resource.Cache;

namespace Gemini
{
    public class ExchangeMaterialIcon : MonoBehaviour
    {
        [SerializeField] private GameObject iconArea;
        [SerializeField] private Text quantity;
        [SerializeField] private Button iconButton;

        public bool IsSatisfied
        {
            get { return isSatisfied; }
        }

        /// <summary>
        /// Starts true and only Initialize can clear it, so the value means something only after
        /// Initialize has run.
        /// </summary>
        private bool isSatisfied = true;

        public void Initialize(RequiredItemEntity requiredItem)
        {
            switch (requiredItem.RequiredItemType)
            {
                // Currency-like types show only the price, e.g. "500". Other types show the amount
                // held over the amount required, so holding 3 of 5 gives "3 / 5".
                case ItemType.Coin:
                case ItemType.FriendPoint:
                case ItemType.FreeGem:
                    quantity.text = requiredItem.Price.ToString();
                    break;
                default:
                    quantity.text = requiredItem.PossessionQuantity + " / " + requiredItem.Price;
                    break;
            }

            // 交換に必要なアイテムが足りてないとき
            if (requiredItem.Price > requiredItem.PossessionQuantity)
            {
                // Holding 3 against a price of 5 turns the text red and marks the material unmet.
                // Holding exactly 5 leaves it satisfied.
                quantity.color = new Color(1f, 0f, 0f, 1f); // red
                isSatisfied = false;
            }

            switch (requiredItem.RequiredItemType)
            {
                // A Unit material gets no icon, only the amount text.
                case ItemType.Unit:
                    break;
                case ItemType.Guardian:
                    GuardianIcon guardian = GuardianIcon.GetInstance(
                        GuardianService.Instance.MakeGuestGuardianEntity(
                            requiredItem.RequiredSubId, 0, requiredItem.RequiredPlusValue
                        ),
                        GuardianIcon.UsingSituation.Shop
                    );
                    // Icons are scaled to 0.4 on x and y to fit the material slot.
                    guardian.transform.localScale = new Vector3(0.4f, 0.4f);
                    guardian.transform.SetParent(iconArea.transform, false);
                    break;

                default:
                    var item = GeServerAgent.ServerProvider.Model.Item.GetMasterItem(
                        requiredItem.RequiredItemType,
                        requiredItem.RequiredSubId,
                        0
                    );

                    // ItemIconのインスタンス生成
                    ItemIcon icon = CommonComponentPrefabCache.Instance.MakeItemIcon(iconArea.transform, item, false,
                        true);

                    icon.IsLongClickable = false;
                    icon.transform.localScale = new Vector3(0.4f, 0.4f);

                    // For items with a plus value, the badge is drawn as maxed once the required
                    // value reaches the accessory's maximum, e.g. 5 against a maximum of 5.
                    if (requiredItem.hasEquipmentPlusValue())
                    {
                        int accessoryMaxPlusValue =
                            AccessoryService.Instance.GetAccessoryMaxPlusValue(requiredItem.RequiredSubId);
                        icon.SetPulsValue(requiredItem.RequiredPlusValue,
                            requiredItem.RequiredPlusValue >= accessoryMaxPlusValue);
                        item.PlusValue = requiredItem.RequiredPlusValue;
                    }

                    // The whole material slot opens the detail dialog of the icon built here.
                    iconButton.OnClick(_ =>
                    {
                        icon.ShowItemDetailDialog();
                    });
                    break;
            }
        }
    }
}
