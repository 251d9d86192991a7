/*
 * Party-edit base screen that, on each entry into the view layer, deploys a unit counter, unit,
 * accessory, weapon and guardian lists and a tabbed header, skipping any whose field is already
 * set so later entries reuse them. The header's tab stream is the single switch for what is
 * visible: it hides detail panels, saves the accessory or weapon filters of the list being left,
 * shows only the chosen list, restores that tab's filters and sort, and then calls OnSwitchTab.
 * Derived classes fill the lists in InitializeAllList and add their own setup in
 * OnEnterViewLayerParts, both awaited after deployment and wide-screen placement. Leaving the
 * layer deselects items, while leaving the page clears the unit, accessory and weapon lists and
 * nulls them with the header and counter, so those are deployed again on the next entry.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using UniRx;
using UnityEngine;

namespace Gemini.Party
{
    /// <summary>
    /// 各項目一覧・リストを操作する画面の基底クラス.
    /// </summary>
    public abstract class BaseListViewLayer : PageViewLayerBase<PartyPageModel>
    {
        /// <summary>
        /// Tab header whose OnActiveButtonType stream decides which list is active; its
        /// subscription is made once for each header instance created in OnEnterViewLayer.
        /// </summary>
        protected ListHeader _listHeader;
        
        /// <summary>
        /// ユニットカウンター.
        /// </summary>
        protected ListCounter _listCounter;

        /// <summary>
        /// リストの横の幅(固定).
        /// </summary>
        protected const int listWidth = 760;

        /// <summary>
        /// リストの上のマージン(固定).
        /// </summary>
        protected const int listMarginTop = 80;

        /// <summary>
        /// リストの下のマージン(固定).
        /// </summary>
        protected const int listMarginBottom = 140;

        /// <summary>
        /// 左右にあるスクロールバーの幅.
        /// </summary>
        protected const int listSpacingScrollbarForSide = 8;

        /// <summary>
        /// ユニット一覧.
        /// </summary>
        protected WrapUnitList _unitList;
        
        /// <summary>
        /// 装飾品一覧.
        /// </summary>
        protected WrapAccessoryList _accessoryList;
        /// <summary>
        /// Filters last in effect on the accessory tab, saved when that tab is left and handed back
        /// to the shared filter component when it is opened again.
        /// </summary>
        protected IEnumerable<PlayerDataFilterType> _accessoryFilters;
        
        /// <summary>
        /// 武器一覧.
        /// </summary>
        protected WrapAccessoryList _weaponList;
        /// <summary>
        /// Same as _accessoryFilters for the weapon tab; the two are needed because both tabs share
        /// one AccessoryFilterComponent in the header.
        /// </summary>
        protected IEnumerable<PlayerDataFilterType> _weaponFilters;

        /// <summary>
        /// 護石一覧.
        /// </summary>
        protected GuardianList _guardianList;
        
        /// <summary>
        /// 各一覧の初期化.
        /// </summary>
        protected abstract Task InitializeAllList();

        private bool _isShowing = false;

        public override SceneFlag MySceneFlag => SceneFlag.PartyEdit;

        protected override void ViewLayerBind(SceneModel model)
        {
            return;
        }

        /// <summary>
        /// Deploys the shared components, wires the header, adjusts for wide screens, then awaits
        /// InitializeAllList and OnEnterViewLayerParts in that order.
        /// </summary>
        protected override async Task OnEnterViewLayer(bool isFirstEnter)
        {
            // Stored before any await, so the page model names this layer as current while the
            // deployments below are still pending.
            PageModel.CurrentViewLayer = MyLayerFlagName;
            _isShowing = true;

            // リストレイアウトプロパティ定義:
            // ユニットリスト.
            var unitListLayoutOption = new ListLayoutOption
            {
                Width = 220 + (159 + 5) * 4,// 753
                Height = 380,
                MarginTop = 46,
                MarginLeft = 183,
                UseCenterAnchor = true
            };

            // 護石リスト.
            var guardianListLayoutOption = new ListLayoutOption
            {
                Width = 220 + (159 + 5) * 4,// 753
                Height = 380,
                MarginTop = 46,
                MarginLeft = 183,
                ListSpacing = new Vector2(9f, 10f),
                UseCenterAnchor = true
            };
            
            // 枠・共通のアイテムは先にプレファブ展開.
            
            // カウンター.
            if (null == _listCounter)
            {
                // Each deployment below awaits the prefab cache and runs only when its field is
                // null, so re-entering the layer within the same page keeps the earlier instances.
                _listCounter = await ListPrefabCache.Instance.DeployListCounter(this, new LayoutOption()
                {
                    MarginTop = -250,
                    MarginLeft = 690,
                    UseCenterAnchor = true
                });
            }

            // ユニットリスト.
            if (null == _unitList)
            {
                // Unit, accessory and weapon lists are all deployed with unitListLayoutOption, so
                // they cover the same area and the tab handler keeps only one of them active.
                _unitList = await ListPrefabCache.Instance.DeployWrapUnitList(this, unitListLayoutOption);
            }

            // 装飾品リスト.
            if (null == _accessoryList)
            {
                _accessoryList = await ListPrefabCache.Instance.DeployWrapAccessoryList(this, unitListLayoutOption);
            }

            // 武器リスト.
            if (null == _weaponList)
            {
                // Weapons are shown with the accessory list type, so weapon sort and filter state
                // flows through the header's AccessoryFilterComponent just like accessories.
                _weaponList = await ListPrefabCache.Instance.DeployWrapAccessoryList(this, unitListLayoutOption);
                // 装飾品と「表示可能な装飾品がありません」のテキストがかぶってたので、差換え.
                _weaponList.SetDefaultEmptyText("表示可能な武器がありません");
            }

            // 護石リスト.
            if (null == _guardianList)
            {
                // The guardian list differs from the others only in its ListSpacing of 9 by 10.
                _guardianList = await ListPrefabCache.Instance.DeployGuardianList(this, guardianListLayoutOption);
            }
            
            // Everything up to the end of this block is bound to the new header, so callbacks and
            // the tab subscription are registered once per header instance.
            if (null == _listHeader)
            {
                _listHeader = await PartyPagePrefabCache.Instance.DeployListHeader(this, new LayoutOption()
                {
                    MarginTop = 185,
                    MarginLeft = 178,
                    UseCenterAnchor = true
                });

                // The four tab types given to the header; each one has a case in the tab switch
                // below.
                var buttons = new[]
                {
                    ListHeader.ButtonType.Unit,
                    ListHeader.ButtonType.Guardian,
                    ListHeader.ButtonType.Accessory,
                    ListHeader.ButtonType.Weapon
                };

                _listHeader.Initialize(buttons);
                // Unit sort and filter go through virtual methods, letting derived screens replace
                // the default list calls.
                _listHeader.SetUnitSortFilter(ApplyUnitSort, ApplyUnitFilters);
                // Header sort reaches ApplyAccessorySort, which touches only the accessory list,
                // while header filters go through ApplyAccessoryAndWeaponFilters, which picks the
                // list by the active tab.
                _listHeader.SetAccessorySortFilter(ApplyAccessorySort, ApplyAccessoryAndWeaponFilters);
                _listHeader.SetGuardianSortFilter(ApplyGuardianSort, ApplyGuardianFilters);

                // Runs on every tab activation and does the whole visibility switch; nothing
                // inside the lambda awaits.
                _listHeader.OnActiveButtonType.Subscribe(async (ListHeader.ButtonType buttonType) =>
                {
                    // All detail panels are hidden so details of an item from the previous tab do
                    // not remain over the new list.
                    PageModel.UnitDetailPanel.Hide();
                    PageModel.AccessoryDetailPanel.Hide();
                    PageModel.GuardianDetailPanel.Hide();
                    
                    // The counter is hidden for every tab first; only the Unit case shows it
                    // again.
                    if (null != _listCounter)
                    {
                        _listCounter.gameObject.SetActive(false);
                    }

                    // At this point activeSelf still reflects the tab being left, so the shared
                    // component's current filters are saved for whichever of the accessory or
                    // weapon lists was visible before it is reset for the new tab.
                    if (_accessoryList.gameObject.activeSelf)
                    {
                        _accessoryFilters = _listHeader.AccessoryFilterComponent.CurrentPlayerDataFilterTypes;
                    }

                    if (_weaponList.gameObject.activeSelf)
                    {
                        _weaponFilters = _listHeader.AccessoryFilterComponent.CurrentPlayerDataFilterTypes;
                    }

                    switch (buttonType)
                    {
                        case ListHeader.ButtonType.Unit:
                            _accessoryList.gameObject.SetActive(false);
                            _guardianList.gameObject.SetActive(false);
                            _weaponList.gameObject.SetActive(false);
                            _unitList.gameObject.SetActive(true);
                            if (null != _listCounter)
                            {
                                _listCounter.gameObject.SetActive(true);
                            }
                            break;
                        case ListHeader.ButtonType.Accessory:
                            _unitList.gameObject.SetActive(false);
                            _guardianList.gameObject.SetActive(false);
                            _weaponList.gameObject.SetActive(false);
                            _accessoryList.gameObject.SetActive(true);
                            // Restores the accessory filters saved earlier, then reapplies the
                            // stored accessory sort, which needs the active tab to already be
                            // Accessory to target the right list.
                            _listHeader.AccessoryFilterComponent.Reset(PlayerDataType.Accessory, _accessoryFilters);
                            ResetAccessorySort(PlayerDataType.Accessory);
                            break;
                        case ListHeader.ButtonType.Weapon:
                            _unitList.gameObject.SetActive(false);
                            _guardianList.gameObject.SetActive(false);
                            _accessoryList.gameObject.SetActive(false);
                            _weaponList.gameObject.SetActive(true);
                            // Weapon counterpart: the same component is reset to weapon data with
                            // the weapon filters, and ResetAccessorySort then applies the stored
                            // weapon sort to the weapon list.
                            _listHeader.AccessoryFilterComponent.Reset(PlayerDataType.Weapon, _weaponFilters);
                            ResetAccessorySort(PlayerDataType.Weapon);
                            break;
                        case ListHeader.ButtonType.Guardian:
                            _unitList.gameObject.SetActive(false);
                            _accessoryList.gameObject.SetActive(false);
                            _weaponList.gameObject.SetActive(false);
                            _guardianList.gameObject.SetActive(true);
                            break;
                    }

                    // Called after visibility, filters and sort are settled, so overrides see the
                    // final state of the new tab.
                    OnSwitchTab(buttonType);
                });
            }
            
            // ワイド画面向け.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                // On wider screens each component is scaled and given a fixed local position,
                // replacing the placement from its layout margins; all four lists share the
                // position (-370, -25).
                _listCounter.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                _listCounter.transform.localPosition = new Vector2(30f, -205f);

                _unitList.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                _unitList.transform.localPosition = new Vector2(-370, -25f);

                _accessoryList.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                _accessoryList.transform.localPosition = new Vector2(-370, -25f);

                _weaponList.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                _weaponList.transform.localPosition = new Vector2(-370, -25f);

                _guardianList.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                _guardianList.transform.localPosition = new Vector2(-370, -25f);
                
                _listHeader.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                _listHeader.transform.localPosition = new Vector2(-375, 141);
            }

            // 護石領域は他のリストと同時に表示されないようにする.
            if (_listHeader.ActiveButtonType != ListHeader.ButtonType.Guardian)
            {
                // Only the guardian list is forced off here; the other lists keep the visibility
                // they were deployed with or were last given by the tab handler.
                _guardianList.gameObject.SetActive(false);
            }

            // Awaited only after every list field has been assigned above, so implementations can
            // use any of them.
            await InitializeAllList();

            // 派生先の処理.
            await OnEnterViewLayerParts();
        }

        /// <summary>
        /// Hook called at the end of every tab switch with the newly active tab type; empty by
        /// default.
        /// </summary>
        protected virtual void OnSwitchTab(ListHeader.ButtonType tab)
        {
        }
        
        /// <summary>
        /// 派生先の処理.
        /// </summary>
        protected virtual Task OnEnterViewLayerParts()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Null-conditional calls because OnLeavePage may already have nulled these fields.
        /// </summary>
        protected override Task OnLeaveViewLayer()
        {
            _unitList?.UnselectAll();
            _accessoryList?.UnselectAll();
            _weaponList?.UnselectAll();
            _guardianList?.UnselectAll();
            return Task.CompletedTask;
        }
        
        protected override Task OnEnterPage(bool isFirstEnter)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Clears and nulls the unit, accessory and weapon lists along with the header and counter,
        /// so the null checks in OnEnterViewLayer deploy them again on the next entry.
        /// </summary>
        protected override Task OnLeavePage()
        {
            _unitList?.Clear();
            _unitList = null;

            _accessoryList?.Clear();
            _accessoryList = null;

            _weaponList?.Clear();
            _weaponList = null;
            
            _listHeader = null;
            _listCounter = null;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Shows the unit list's count against the server's unit limit, for example 45 units with a
        /// limit of 300 gives Current 45 and Max 300; nothing is done while the counter is null.
        /// </summary>
        protected void RefreshUnitListCounter()
        {
            if (null != _listCounter)
            {
                _listCounter.Current = _unitList.Count;
                _listCounter.Max = GeServerAgent.ServerProvider.Model.LimitInfo.LimitInfo.UnitCountLimit;
            }
        }

        protected virtual void ApplyUnitSort(PlayerDataSortType sortType)
        {
            _unitList.ApplySort(sortType);
        }

        protected virtual void ApplyUnitFilters(IEnumerable<PlayerDataFilterType> filters)
        {
            _unitList.ApplyFilters(filters);
        }

        protected virtual void ApplyAccessorySort(PlayerDataSortType sortType) => _accessoryList.ApplySort(sortType);
        protected virtual void ApplyAccessoryFilters(IEnumerable<PlayerDataFilterType> filters) => _accessoryList.ApplyFilters(filters);
        protected virtual void ApplyWeaponSort(PlayerDataSortType sortType) => _weaponList.ApplySort(sortType);
        protected virtual void ApplyWeaponFilters(IEnumerable<PlayerDataFilterType> filters) => _weaponList.ApplyFilters(filters);

        protected virtual void ApplyGuardianSort(PlayerDataSortType sortType) => _guardianList.ApplySort(sortType);
        protected virtual void ApplyGuardianFilters(IEnumerable<PlayerDataFilterType> filters) => _guardianList.ApplyFilter(filters);
        
        protected virtual void ApplyUnitShowAbility(bool isShow)
        {
            _unitList.ApplyShowAbility(isShow);
        }

        /// <summary>
        /// Routes by the active tab, so any tab other than Accessory sorts the weapon list; the
        /// sort type is also written into each data item of that list.
        /// </summary>
        protected void ApplyAccessoryAndWeaponSort(PlayerDataSortType sortType)
        {
            if (_listHeader.ActiveButtonType == ListHeader.ButtonType.Accessory)
            {
                _accessoryList.ApplyMutipleSort(new[] { sortType });
                foreach (var item in _accessoryList.GetAllData())
                {
                    item.SortType = sortType;
                }
            }
            else
            {
                _weaponList.ApplyMutipleSort(new[] { sortType });
                foreach (var item in _weaponList.GetAllData())
                {
                    item.SortType = sortType;
                }
            }
        }

        /// <summary>
        /// Looks up the stored sort under the runtime type name plus the data-type key, so each
        /// derived screen keeps its own accessory and weapon sort; RarityDesc is used when nothing
        /// is stored.
        /// </summary>
        protected void ResetAccessorySort(PlayerDataType dataType)
        {
            var key = ListFilterComponent.GetSortTypeKey(dataType);
            var sortType = _listHeader.AccessoryFilterComponent.GetCurrentSortType(GetType().Name + key, PlayerDataSortType.RarityDesc);
            ApplyAccessoryAndWeaponSort(sortType);
        }

        /// <summary>
        /// Saves the filters for the active tab before applying them, keeping _accessoryFilters and
        /// _weaponFilters in step with what the user set; any tab other than Accessory counts as
        /// the weapon tab.
        /// </summary>
        protected void ApplyAccessoryAndWeaponFilters(IEnumerable<PlayerDataFilterType> filters)
        {
            if (_listHeader.ActiveButtonType == ListHeader.ButtonType.Accessory)
            {
                _accessoryFilters = filters;
                _accessoryList.ApplyFilters(filters);
                return; 
            }
            
            _weaponFilters = filters;
            _weaponList.ApplyFilters(filters);
        }
    }
}
