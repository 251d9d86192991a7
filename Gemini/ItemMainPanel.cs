/*
 * Builds the item screen: a horizontal tab menu with one tab per ItemModel tab entry, one ItemList
 * per tab created on first visit, and a single detail panel deployed beside the lists. Lists are
 * cached in prefabMap by tab index, and switching tabs hides the detail and activates only the
 * current list. RefreshItemList fills a list with owned, visible items and wires each icon's click
 * to ShowDetail, which deploys the detail panel the first time it is needed. The OnRefresh
 * subscription set up in OnDeploy rebuilds only the lists that already exist.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;
using Gemini.Office;
using Gemini.Resource.Cache;
using Random = UnityEngine.Random;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class ItemMainPanel : DeployableComponentBase
    {
        public override bool UseFrameWindow => true;
        private HorizontalTabMenu _tabMenu;

        [SerializeField]
        private ItemCategoryTabPrefab TabPrefab = null;

        [SerializeField]
        private GridLayoutGroup TabGroup = null;

        [SerializeField]
        private ItemDetailPanel detailPanel = null;

        /// <summary>
        /// itemModel.Initialize runs on every call, but the tab menu and its subscription are built
        /// only while _tabMenu is still null.
        /// </summary>
        public async Task Initialize(SceneModel model)
        {
            var itemModel = model.FindModel<ItemModel>();
            itemModel.Initialize();

            if (_tabMenu == null)
            {
                var tabMenu = await SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.DeployHorizontalTabMenu(this, new LayoutOption { MarginTop = 35, MarginLeft = 32 });
                _tabMenu = tabMenu;

                var tabNames =
                    itemModel.TabDataList.Select((tab) => tab.Category.Name)
                        .ToList();

                _tabMenu.Initialize(tabNames);
                _tabMenu.OnActiveTabIndex.Subscribe(
                    async (tabIndex) =>
                    {
                        // A negative index means no tab is active, so nothing is built or shown.
                        if (tabIndex < 0)
                        {
                            return;
                        }


                        ItemTabData tabData = null;
                        // A tab's list is deployed and filled the first time the tab is visited;
                        // later visits reuse the cached list.
                        if (!prefabMap.ContainsKey(tabIndex))
                        {
                            // 新規で作成などの時
                            var layoutOption = new ListLayoutOption()
                            {
                                MarginLeft = 40, MarginTop = 100, MarginBottom = 40, Width = 752
                            };
                            var itemList =
                                await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeployItemList(this,
                                    layoutOption);
                            tabData = itemModel.TabDataList[tabIndex];
                            RefreshItemList(tabData, itemList);
                            prefabMap.Add(tabIndex, itemList);
                        }

                        // The detail is hidden on every switch, before the lists are toggled.
                        HideDetail();
                        ItemList selectedItemList = null;
                        foreach (var prefabIndex in prefabMap.Keys)
                        {
                            var itemList = prefabMap[prefabIndex];
                            if (prefabIndex == tabIndex)
                            {
                                selectedItemList = itemList;
                                itemList.gameObject.SetActive(true);
                            }
                            else
                            {
                                itemList.gameObject.SetActive(false);
                            }
                        }

                        // tabData is non-null only when the list was created in this same call, so
                        // only then is the detail reopened for the list's first selected key.
                        if (tabData != null && null != selectedItemList && 0 < selectedItemList.SelectedCount)
                        {
                            var keys = selectedItemList.GetSelectedIconKeys();
                            if (0 < keys.Count)
                            {
                                var icon = selectedItemList.FindIcon(keys[0]);
                                await ShowDetail(tabData, icon.ItemEntity);
                            }
                        }
                    }
                );

                // Selects the first tab; its list is built through the subscription above when the
                // menu reports the change.
                _tabMenu.ActiveTabIndex = 0;
            }
        }

        private List<ItemCategoryTabPrefab> tabList = new List<ItemCategoryTabPrefab>();
        /// <summary>
        /// Maps tab index to its list; it holds only tabs that have been visited.
        /// </summary>
        private Dictionary<int, ItemList> prefabMap = new Dictionary<int, ItemList>();
        /// <summary>
        /// Deployed instance made from the serialized detailPanel template on first ShowDetail.
        /// </summary>
        private ItemDetailPanel _detailPanel;

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Screens wider than the default get a fixed scale and a shifted position.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                ScreenUtil.SetPosition(gameObject, new Vector3(-405,0,0));
            }
            
            var model = SceneModel.FindModel<ItemModel>();
            var tabModels = model.TabDataList;

            // On refresh, each tab index that already has a list is rebuilt from the matching tab
            // data, and unvisited tabs stay unbuilt. AddTo(this) ties the subscription to this
            // component.
            model.OnRefresh
                .Subscribe(_ =>
                {
                    HideDetail();

                    for (var index = 0; index < tabModels.Count; index++)
                    {
                        var tabModel = tabModels[index];
                        if (prefabMap.ContainsKey(index))
                        {
                            var itemList = prefabMap[index];
                            RefreshItemList(tabModel, itemList);
                        }
                    }
                })
                .AddTo(this);

            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }

        /// <summary>
        /// Clears the list and re-adds the items of this tab's types and category that are owned
        /// (Having). Null entries are logged and skipped, as are items failing IsShow or marked
        /// IsHideInOffice.
        /// </summary>
        private void RefreshItemList(ItemTabData tabData, ItemList _itemList)
        {
            var tabMenuModel = SceneModel.FindModel<OfficePageModel>().TabMenu;

            var ownedItems =
                ItemService.Instance.GetItemsByCategory(tabData.ItemTypeList, (int)tabData.ItemCategoryType)
                    .Where(item => item.Having);

            _itemList.Clear();
            foreach (var item in ownedItems)
            {
                if (item == null)
                {
                    GeLogger.Warning($"RefreshItemList item is null...");
                    continue;
                }

                if (item.IsShow() == false || item.IsHideInOffice)
                {
                    continue;
                }

                var icon = _itemList.AddIcon(item, false);
                icon.SetLimitedDate(item.StartAt,item.EndAt);
                icon.ShowItemQuantity(true);

                icon.UseFrameOnSelect = true;
                // The closure captures tabData, so the detail uses this tab's category. The detail
                // is shown first, then the new marker is hidden, the click is recorded on the
                // office tab menu model and the icon is marked selected.
                icon.OnClick = async (_item) =>
                {
                    await this.ShowDetail(tabData, _item);
                    icon.HideNewIcon();
                    tabMenuModel.SetItemClicked(_item);
                    _itemList.Select(_item);
                }; 
            }

            // After a rebuild the list starts from the top.
            _itemList.ScrollToTop();
        }

        private async Task ShowDetail(ItemTabData tabData, IItemEntity item)
        {
            // The detail panel is deployed once, at a fixed left margin with stretched height, and
            // reused for later items.
            if (_detailPanel == null)
            {
                var detailPanel = await this.detailPanel.Deploy(this.detailPanel, this, new LayoutOption
                {
                    MarginTop = 0, MarginBottom = 0, MarginLeft = 838, StretchHeight = true
                });

                _detailPanel = detailPanel;
            }

            _detailPanel.RefreshItem(item, tabData);
            _detailPanel.gameObject.SetActive(true);
        }

        private void HideDetail()
        {
            // Before the first ShowDetail there is no panel, so nothing is hidden.
            _detailPanel?.gameObject.SetActive(false);
        }
    }
}
