/*
 * Keeps a list of item icons keyed by the item id as a string, alongside _itemList, which holds
 * the entities in the order used for filtering and sorting. AddIcon creates an icon and registers
 * it in both places. Select, Unselect and FindIcon turn an entity into that same key. ApplyFilter
 * and ApplySort build queries over _itemList and pass the results to _listBody, which shows the
 * matching icons or reorders them by key. The remaining methods switch icon buttons in the active
 * view content on or off, and enabling the object clears the selection except during a tutorial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class ItemList : ListBase, IFilterableList
    {
        public override string DefaultEmptyText => "アイテムがありません";
        /// <summary>
        /// Entity order here is what ApplySort rewrites and turns into the key order given to
        /// _listBody.
        /// </summary>
        protected List<IItemEntity> _itemList = new List<IItemEntity>();

        public ItemIcon AddIcon(IItemEntity itemEntity, bool visibleNew = false)
        {
            // The icon is created with no parent.
            var icon = SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.MakeItemIcon(null, itemEntity, visibleNew);

            // Quantity display depends only on the item type, via the fixed list below.
            icon.IsItemQuantityShow = IsDisplayHaveItemQuantity(itemEntity);

            _itemList.Add(itemEntity);
            // The key is Id.ToString(); Select, Unselect, FindIcon and ApplySort derive it the
            // same way, so all of them must agree on this form.
            _listBody.Add(itemEntity.Id.ToString(), icon);

            return icon;
        }

        /// <summary>
        /// True only for the listed item types; every other type returns false.
        /// </summary>
        public bool IsDisplayHaveItemQuantity(IItemEntity itemEntity)
        {
            return itemEntity.ItemType == ItemType.リアルドロップキャンディ ||
                   itemEntity.ItemType == ItemType.レアダブルカニバゼリー ||
                   itemEntity.ItemType == ItemType.レアダブルカニバブルーベリー ||
                   itemEntity.ItemType == ItemType.リアルドロップキャンデー出現方法変更 ||
                   itemEntity.ItemType == ItemType.取得フレーバーキャンディ出現方法変更 ||
                   itemEntity.ItemType == ItemType.豪華フレーバーキャンディ出現方法変更 ||
                   itemEntity.ItemType == ItemType.レアキャンディ出現方法変更 ||
                   itemEntity.ItemType == ItemType.かにばサポートキャンデー出現方法変更 ||
                   itemEntity.ItemType == ItemType.郷愁キャンディ出現方法変更 ||
                   itemEntity.ItemType == ItemType.期間限定タイムトライアルキャンディ出現方法変更 ||
                   itemEntity.ItemType == ItemType.最強運命日チケット;
        }

        public ItemIcon Select(IItemEntity itemEntity)
        {
            return (ItemIcon)base.Select(itemEntity.Id.ToString());
        }

        public void Unselect(IItemEntity itemEntity)
        {
            base.Unselect(itemEntity.Id.ToString());
        }

        /// <summary>
        /// Each recognised filter type adds one predicate, and the predicates are chained with
        /// Where, so an item must pass all of them. Unknown types add nothing, and an empty list
        /// lets every item through. These predicates cast to FriendshipItemEntity, so the list must
        /// hold only that type when they are used.
        /// </summary>
        public void ApplyFilter(List<PlayerDataFilterType> filterTypes)
        {
            var filters = new List<Func<IItemEntity, bool>>();

            foreach (var filterType in filterTypes)
            {
                switch (filterType)
                {
                    case PlayerDataFilterType.PresentBook:
                        filters.Add(item => (((FriendshipItemEntity)item).GiftItemType) == UnitGiftItemType.Book);
                        break;
                    case PlayerDataFilterType.PresentFlower:
                        filters.Add(item => ((FriendshipItemEntity)item).GiftItemType == UnitGiftItemType.Flower);
                        break;
                    case PlayerDataFilterType.PresentPerfume:
                        filters.Add(item => ((FriendshipItemEntity)item).GiftItemType == UnitGiftItemType.Perfume);
                        break;
                    case PlayerDataFilterType.PresentDoll:
                        filters.Add(item => ((FriendshipItemEntity)item).GiftItemType == UnitGiftItemType.Doll);
                        break;
                    case PlayerDataFilterType.PresentBig:
                        // The big/small split is at a Value of 1000: 1000 counts as big and 999 as
                        // small. Selecting both filters leaves nothing.
                        filters.Add(item => ((FriendshipItemEntity)item).Value >= 1000);
                        break;
                    case PlayerDataFilterType.PresentSmall:
                        filters.Add(item => ((FriendshipItemEntity)item).Value < 1000);
                        break;
                }
            }

            IEnumerable<IItemEntity> query = _itemList;
            foreach (var f in filters)
            {
                query = query.Where(f);
            }

            // The query is deferred and only evaluated inside this callback. The callback
            // activates the icon of each match and returns how many matched, counting a match even
            // when no icon is found for it.
            _listBody.FilterIcons(() =>
            {
                var count = 0;
                foreach (var equipment in query.ToList())
                {
                    FindIcon(equipment)?.gameObject.SetActive(true);
                    count++;
                }

                return count;
            });
        }

        /// <summary>
        /// Rewrites _itemList in the requested order, then passes the resulting keys so _listBody
        /// reorders its icons. OrderBy and OrderByDescending keep the previous relative order for
        /// equal quantities. CategorizeAsc casts every entry to FriendshipItemEntity. An unhandled
        /// sort type still re-sends the current order.
        /// </summary>
        public async Task ApplySort(PlayerDataSortType sortType)
        {
            switch (sortType)
            {
                case PlayerDataSortType.CategorizeAsc:
                    _itemList = _itemList.Cast<FriendshipItemEntity>().OrderBy(item => item.GiftItemType).ToList<IItemEntity>();
                    break;
                case PlayerDataSortType.QuantityAsc:
                    _itemList = _itemList.OrderBy(item => item.Quantity).ToList<IItemEntity>();
                    break;
                case PlayerDataSortType.QuantityDesc:
                    _itemList = _itemList.OrderByDescending(item => item.Quantity).ToList<IItemEntity>();
                    break;
            }

            var newKeys = _itemList.Select(item => item.Id.ToString()).ToList();
            await _listBody.SortByNewKeys(newKeys);
        }

        /// <summary>
        /// Returns null when no icon is registered under the item's key.
        /// </summary>
        public ItemIcon FindIcon(IItemEntity itemEntity)
        {
            var icon = _listBody.Find(itemEntity.Id.ToString());
            if (null != icon)
            {
                return (ItemIcon)icon;
            }

            return null;
        }

        public ItemIcon FindIcon(string key)
        {
            var icon = _listBody.Find(key);
            if (null != icon)
            {
                return (ItemIcon)icon;
            }

            return null;
        }

        /// <summary>
        /// The number counts children of ActiveViewContent in their current order, including
        /// children without an ItemIcon, in which case the result is null.
        /// </summary>
        public ItemIcon GetIconByListNumber(int number)
        {
            return _listBody.ActiveViewContent.GetChild(number).GetComponent<ItemIcon>();
        }

        /// <summary>
        /// Skips the first child that carries an ItemIcon and leaves its button as it is; children
        /// without an ItemIcon do not count as that first one.
        /// </summary>
        public void SetAllButtonClickAllowIgnoreFirst(bool can)
        {
            // 最初のやつはケーキに入ってるファーストドロップに属性一致解放ができなくなる際に使うので、無視して解放する
            bool firstSkipped = false;
            foreach (Transform child in _listBody.ActiveViewContent)
            {
                var itemIcon = child.gameObject.GetComponent<ItemIcon>();
                if (itemIcon == null)
                {
                    continue;
                }

                if (firstSkipped == false)
                {
                    firstSkipped = true;
                    continue;
                }

                itemIcon.IconButton.interactable = can;
            }
        }

        public void SetAllButtonClickAllow(bool can)
        {
            foreach (Transform child in _listBody.ActiveViewContent)
            {
                var itemIcon = child.gameObject.GetComponent<ItemIcon>();
                if (itemIcon == null)
                {
                    continue;
                }

                itemIcon.IconButton.interactable = can;
            }
        }

        /// <summary>
        /// Selection is cleared every time the list becomes active, unless a tutorial is running.
        /// The null check covers enabling before _listBody exists.
        /// </summary>
        private void OnEnable()
        {
            if (TutorialInfo.Instance.IsTutorialActive() == false && _listBody != null)
            {
                _listBody.UnselectAll();
            }
        }
    }
}
