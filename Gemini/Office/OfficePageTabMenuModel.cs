/*
 * Holds the office page's tab menu model. It builds five tab items in enum order, plus a map from
 * tab type to item. It also tracks "new" badges for the Dear, picture book and item tabs. Each
 * badge is computed from service data, minus whatever the player has clicked while this model
 * instance exists. Clicks are kept only in in-memory sets. Each Set...Clicked method records a key
 * and recomputes its reactive flag, which OfficePageBinder pushes to the tab icons. Each Check...
 * method recomputes its flag on demand and returns it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using GeServerAgent.Security;
using GeServerAgent.Utility;
using UniRx;

namespace Gemini.Office
{
    public class OfficePageTabMenuModel : TabMenuModelBase<OfficeTabType>
    {
        public OfficePageTabMenuModel()
        {
            // The list order matches the OfficeTabType values, because OfficePageBinder casts the
            // tab index straight to the enum.
            TabMenuItems = new List<TabMenuItem>
            {
                //   OfficeTabType.Dear
                new TabMenuItem("親愛度", ViewLayerFlagName.DearEventMain,
                    (int) OfficeTabType.Dear),
                //   OfficeTabType.Reference
                new TabMenuItem("図鑑", ViewLayerFlagName.PictureBookMain,
                    (int) OfficeTabType.Reference),

                //   OfficeTabType.Friend
                new TabMenuItem("フレンド", ViewLayerFlagName.FriendMain,
                    (int) OfficeTabType.Friend),
                //   OfficeTabType.Scenario
                new TabMenuItem("シナリオ", ViewLayerFlagName.AlbumMain,
                    (int) OfficeTabType.Scenario),
                //   OfficeTabType.Item
                new TabMenuItem("アイテム", ViewLayerFlagName.ItemMain,
                    (int) OfficeTabType.Item),
            };

            // The map picks items by list position, so reordering TabMenuItems means updating
            // these indexes as well.
            tabMenuItemMap = new Dictionary<OfficeTabType, TabMenuItem>
            {
                {OfficeTabType.Dear, TabMenuItems[0]},
                {OfficeTabType.Reference, TabMenuItems[1]},
                {OfficeTabType.Friend, TabMenuItems[2]},
                {OfficeTabType.Scenario, TabMenuItems[3]},
                {OfficeTabType.Item, TabMenuItems[4]},
            };
        }

        public DateTime UpdateTime;
        public const int UpdateMinutes = 10;

        private bool IsNewInTime(DateTime createdAt)
        {
            // Days counts whole days only: created 23h59m before server time gives 0, so the unit
            // is new; created 25h before gives 1, so it is not.
            return (TimeService.Instance.NowOnServer - createdAt).Days < 1;
        }


        // 親愛度のユニット関連のロジック
        private HashSet<long> ClickedDearUnitsKeys = new HashSet<long>();

        /// <summary>
        /// Dear clicks are keyed by PlayerUnitId, so each owned unit is tracked separately.
        /// </summary>
        public bool IsUnitNewInDear(UnitEntity unit)
        {
            return !ClickedDearUnitsKeys.Contains(unit.PlayerUnitId) && IsNewInTime(unit.CreatedAt);
        }

        public void SetUnitInDearClicked(UnitEntity unit)
        {
            // Adding a key already present does nothing, and the badge is recomputed only when a
            // key is new.
            if (!ClickedDearUnitsKeys.Contains(unit.PlayerUnitId))
            {
                ClickedDearUnitsKeys.Add(unit.PlayerUnitId);
                CheckHasAnyNewUnitInDear();
            }
        }

        public ReactiveProperty<bool> HasAnyNewUnitInDear = new ReactiveProperty<bool>();

        public bool CheckHasAnyNewUnitInDear()
        {
            // Any stops at the first new unit, and an empty unit list gives false.
            HasAnyNewUnitInDear.Value = UnitService.Instance.GetAllUnits()
                .Any((UnitEntity u) => IsUnitNewInDear(u));
            return HasAnyNewUnitInDear.Value;
        }
        // ------

        // 図鑑のユニット関連のロジック
        HashSet<long> ClickedPictureUnitIds = new HashSet<long>();

        /// <summary>
        /// Picture book clicks are keyed by UnitId, so all owned copies of one unit share a single
        /// click.
        /// </summary>
        public bool IsUnitNewInPictureBook(long unitId, DateTime createdAt)
        {
            return !ClickedPictureUnitIds.Contains(unitId) && IsNewInTime(createdAt);
        }

        public void SetUnitInPictureClicked(UnitEntity unit)
        {
            if (!ClickedPictureUnitIds.Contains(unit.UnitId))
            {
                ClickedPictureUnitIds.Add(unit.UnitId);
                CheckHasAnyNewUnitInPicture();
            }
        }

        public ReactiveProperty<bool> HasAnyNewUnitInPicture = new ReactiveProperty<bool>();

        public bool CheckHasAnyNewUnitInPicture()
        {
            HasAnyNewUnitInPicture.Value = UnitService.Instance.GetUnitAlbumDataForJudgeIsNew()
                .Any((UnitService.UnitDataForJudgeIsNew unit) => IsUnitNewInPictureBook(unit.UnitId, unit.CreatedAt));
            return HasAnyNewUnitInPicture.Value;
        }
        // ------

        // アイテムのロジック
        HashSet<string> ClickedItemKeys = new HashSet<string>();
        /// <summary>
        /// The key joins Id and ItemType, so items with the same Id but different types are tracked
        /// separately.
        /// </summary>
        Func<IItemEntity, string> ItemKey = (IItemEntity Item)
            => $"{Item.Id}_{Item.ItemType}";

        public bool IsItemNew(IItemEntity item)
        {
            var key = ItemKey(item);
            // An item counts as new only when it has not been clicked here and the item itself
            // reports IsNew.
            return !ClickedItemKeys.Contains(key) && item.IsNew();
        }

        public void SetItemClicked(IItemEntity item)
        {
            // Clicking an item that is not new records nothing and does not recompute.
            if (IsItemNew(item))
            {
                ClickedItemKeys.Add(ItemKey(item));
                CheckHasAnyNewItem();
            }
        }

        public ReactiveProperty<bool> HasAnyNewItem = new ReactiveProperty<bool>();

        public bool CheckHasAnyNewItem()
        {
            var hasNew = false;
            var categories = ItemService.Instance.GetItemCategories();
            foreach (var c in categories)
            {
                var items = ItemService.Instance.GetItemsByCategory(c.ItemTypeList, (int)c.Id);
                foreach (var item in items)
                {
                    if (IsItemNew(item))
                    {
                        hasNew = true;
                        // The break leaves only the inner loop, so the remaining categories are
                        // still scanned, but hasNew stays true.
                        break;
                    }
                }
            }
            HasAnyNewItem.Value = hasNew;
            return hasNew;
        }
    }
}
