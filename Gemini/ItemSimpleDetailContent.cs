/*
 * Fills a small detail view for one item: its name, its description and a freshly made icon placed
 * under itemIconArea. Long-click is disabled on the icon, and the item's start and end dates are
 * shown on it. Ticket, coin and start-dash item types always hide the quantity. Every other type
 * shows it only when dialogDisplayShow is true.
 */
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.Define;
using Gemini.Resource.Cache;

namespace Gemini
{
    //! アイテム詳細情報表示
    public class ItemSimpleDetailContent : MonoBehaviour
    {
        [SerializeField] private Text itemName;
        [SerializeField] private Text itemDescription;
        [SerializeField] private GameObject itemIconArea;

        public void Show(IItemEntity item, bool dialogDisplayShow = false)
        {
            // 名前
            itemName.text = item.Name;
            // 説明
            itemDescription.text = item.Description;

            // アイテムアイコン
            var icon = SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.MakeItemIcon(itemIconArea.transform, item);
            // Each call makes a new icon under itemIconArea through the shared prefab cache.
            icon.IsLongClickable = false;

            // 期間表示
            icon.SetLimitedDate(item.StartAt, item.EndAt);

            // 表示しない
            switch (item.ItemType)
            {
                // チケット
                case ItemType.CompositeTicket:
                case ItemType.FreeLivePlacementTicket:
                case ItemType.Ticket:
                // ロイスチケット・サブ楽曲チケット
                case ItemType.RoyceTicket:
                case ItemType.DollsLinkTicket:
                // 通貨
                case ItemType.StartDash:
                case ItemType.Coin:
                    // For these types the quantity is hidden whatever dialogDisplayShow says, and
                    // the early return skips the general rule below.
                    icon.ShowItemQuantity(false);
                    return;
            }

            // 表示
            icon.ShowItemQuantity(dialogDisplayShow);
        }
    }
}
