/*
 * Drives the material picker of an enhancement dialog for three kinds of base entity: units,
 * guardians and accessories. A Load*Panel method records the base entity and target type, rebuilds
 * the filter bar and the matching wrap list, fills the list with candidates and wires their click
 * handlers. Every pick goes into _selectedItemList, whose entries each own an icon under
 * selectedRoot. Each change ends in UpdateSelectionMaterial, which sends a MaterialInfo to the
 * party page's enhance panel and the dialog's command, then recomputes which rows are enabled. The
 * TryAutoSelect methods clear the current picks and choose a set either through GetEnhanceIndexes
 * or, for items, by filling up to max level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using Gemini.Party;
using GeServerAgent.Model.Entity;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;

namespace Gemini
{
    /// <summary>
    /// Typed to PartyEnhanceUnitDialog, which is why Deployer can be cast back to it when the
    /// enhance command is updated.
    /// </summary>
    public class PartyEnhanceUnitDialogPanel : DialogPanelBase<PartyEnhanceUnitDialog, PartyEnhanceUnitDialog.ShowParameter>
    {
        /// <summary>
        /// Tab toggles: the unit toggle shows the entity list, and the material toggle shows the
        /// item selector and hides the filter bar; only unit enhancement makes them visible.
        /// </summary>
        [SerializeField] private Toggle unitSelectorToggle = null;
        [SerializeField] private Toggle materialSelectorToggle = null;
        [SerializeField] private GameObject unitSelector = null;
        [SerializeField] private PartyEnhanceMaterialSelectorPanel materialSelector = null;
        /// <summary>
        /// Parent of the filter bar deployed by the Load*Panel methods; hidden while the item tab
        /// is on.
        /// </summary>
        [SerializeField] private RectTransform listFilterArea = null;
        private ListFilterComponent _listFilter;

        /// <summary>
        /// Last filter set chosen for each list kind. These are static, so they outlive this panel
        /// and are applied again by the next Load*Panel call; they stay null until an Apply*Filters
        /// method stores a set.
        /// </summary>
        private static IEnumerable<PlayerDataFilterType> _unitFilters = null;
        private static IEnumerable<PlayerDataFilterType> _guardianFilters = null;
        private static IEnumerable<PlayerDataFilterType> _accessoryFilters = null;

        public override bool UseDialogFrame => true;

        #region 素材選択
        /// <summary>
        /// Parent for the icons of selected entries, both entities and items.
        /// </summary>
        [SerializeField] private RectTransform selectedRoot = null;
        [SerializeField] private Button resetButton = null;
        /// <summary>
        /// Only the list matching EnhanceType is deployed at a time; UnloadDeployedComponent nulls
        /// all three before each load.
        /// </summary>
        private WrapUnitList _unitList;
        protected WrapAccessoryList _accessoryList;
        protected WrapGuardianList _guardianList;

        /// <summary>
        /// Raised when the unit or the material tab turns on, including when
        /// InitilalizeSelectorByType switches a toggle on.
        /// </summary>
        public Action OnUnitMaterialTabActivate { get; set; }
        public Action OnItemMaterialTabActivate { get; set; }

        private PartyPageModel PartyPageModel { get; set; }

        /// <summary>
        /// All current picks, mixing entity entries (Data set) and item entries (IsMaterial,
        /// MaterialId, Num). Each entry owns the icon in LeftDisplayGameObject, so every removal
        /// path destroys that object as well as removing the entry. Item counts are changed by
        /// writing the element back at its index, which raises the collection's replace
        /// notification to subscribers of OnSelectedItemListChange.
        /// </summary>
        private ReactiveCollection<SelectedItem> _selectedItemList = new ReactiveCollection<SelectedItem>();
        public IReadOnlyReactiveCollection<SelectedItem> OnSelectedItemListChange { get { return _selectedItemList; } }
        /// <summary>
        /// A snapshot copy; editing the returned list does not change the selection.
        /// </summary>
        public List<SelectedItem> SelectedItemList => _selectedItemList.ToList();
        public IEnhanceableEntity BaseEntity { get; set; }

        public bool IsActiveUnitTab => unitSelector.activeSelf;

        /// <summary>
        /// Selected entities of the current EnhanceType, cast out of their row data. The query is
        /// deferred, so callers take ToList to fix its contents before the selection changes.
        /// </summary>
        public IEnumerable<IEnhanceableEntity> SelectedEntityList
        {
            get
            {
                // These defaults yield nothing if EnhanceType matches no case.
                Func<SelectedItem, bool> where = (item) => false;
                Func<SelectedItem, IEnhanceableEntity> select = (item) => null;
                if(_selectedItemList.Count <= 0)
                {
                    // A List<UnitEntity> is returned for every type when nothing is selected; it
                    // converts to IEnumerable<IEnhanceableEntity> through covariance.
                    return new List<UnitEntity>();
                }

                switch(EnhanceType)
                {
                    case EnhanceTargetType.Unit:
                        where = (item) => item.IsUnit;
                        select = (item) => (IEnhanceableEntity)((WrapUnitListViewData)item.Data)?.Unit;
                        break;
                    case EnhanceTargetType.Guardian:
                        where = (item) => item.IsGuardian;
                        select = (item) => (IEnhanceableEntity)((WrapGuardianListViewData)item.Data)?.Guardian;
                        break;
                    case EnhanceTargetType.Accessory:
                        where = (item) => item.IsAccessory;
                        select = (item) => (IEnhanceableEntity)((WrapAccessoryListViewData)item.Data)?.Accessory;
                        break;
                }

                // Where runs before Select, so each cast only sees entries of the matching kind.
                return _selectedItemList.Where(item => where(item)).Select(item => select(item));
            }
        }

        /// <summary>
        /// Maps MaterialId to the selected count. ToDictionary needs unique keys, which holds
        /// because SelectMaterial merges a repeated item into its existing entry.
        /// </summary>
        public Dictionary<long, int> SelectedMaterialList
        {
            get
            {
                if(_selectedItemList.Count <= 0)
                {
                    return new Dictionary<long, int>();
                }
                return _selectedItemList.Where(item => item.IsMaterial).ToDictionary(item => item.MaterialId, item => item.Num);
            }
        }

        private int MaxSelectedCount
        {
            get
            {
                return GetMaxCount();
            }
        }

        /// <summary>
        /// Counts entries, not quantities: an item entry with Num 50 counts once against the limit
        /// from GetMaxCount.
        /// </summary>
        private bool HasMaxSelected => _selectedItemList.Count >= MaxSelectedCount;

        /// <summary>
        /// Set first by each Load*Panel method, because the selector setup, the row checks and
        /// every cast of BaseEntity switch on it.
        /// </summary>
        private EnhanceTargetType EnhanceType { get; set; }

        #endregion

        /// <summary>
        /// Runs when the panel is deployed. It caches the party model, adjusts the layout on wide
        /// screens, and wires the reset button and the two tab toggles; the subscriptions are added
        /// to Disposables so they end with the panel.
        /// </summary>
        protected override Task OnPanelDeploy( IDeployerComponent deployer, LayoutOption layoutOption )
        {
            PartyPageModel = SceneModel.FindModel<PartyPageModel>();
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                // ダイアログ幅を300px広げたので、そのぶん縮小する
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                // 300px広げた上でダイアログのセンターが元々と同じ位置にくるように調整
                gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(235, 0);
            }

            // 素材選択
            resetButton.OnClick( _ => ResetSelection() );
            // UniRx's OnValueChangedAsObservable also emits the toggle's current value on
            // subscribe, so this handler runs once right here; UpdateList copes with that because
            // it skips lists that are still null.
            unitSelectorToggle.OnValueChangedAsObservable()
                              .Subscribe(b => {
                                  unitSelector.SetActive(b);
                                  UpdateList();
                                  if(b)
                                  {
                                      OnUnitMaterialTabActivate?.Invoke();
                                  }
                              })
                              .AddTo(Disposables);
            materialSelectorToggle.OnValueChangedAsObservable()
                                  .Subscribe(b => {
                                      materialSelector.gameObject.SetActive(b);
                                      // The filter bar only applies to the entity list, so it is
                                      // hidden while items are shown.
                                      listFilterArea.gameObject.SetActive(!b);
                                      if(b)
                                      {
                                          OnItemMaterialTabActivate?.Invoke();
                                      }
                                  })
                                  .AddTo(Disposables);

            _dialogFrame.ShowWindowFrame();

            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
            _listFilter = null;
            _unitList = null;
        }

        #region 素材選択
        /// <summary>
        /// As async void it cannot be awaited and returns to the caller at the first await, so the
        /// list is filled later. BaseEntity and EnhanceType are set before UnloadDeployedComponent
        /// and InitilalizeSelectorByType because the toggle handlers those trigger read them.
        /// </summary>
        public async void LoadUnitPanel(UnitEntity baseUnit)
        {
            BaseEntity = baseUnit;
            EnhanceType = EnhanceTargetType.Unit;
            UnloadDeployedComponent();
            InitilalizeSelectorByType();
            materialSelector.Initialize();

            // UnloadDeployedComponent has just nulled the filter and the lists, so every load
            // deploys a fresh filter and list.
            if (_listFilter == null)
            {
                _listFilter = await SingletonMonoBehaviour<Gemini.Resource.Cache.ListPrefabCache>.Instance.DeployListFilter(this, new LayoutOption(), listFilterArea.transform);
                _listFilter.Reset(PlayerDataType.Unit);
            }

            if (_unitList == null)
            {
                var listOption = new ListLayoutOption() { Width = 750 };
                var unitList = await SingletonMonoBehaviour<Gemini.Resource.Cache.ListPrefabCache>.Instance.DeployWrapUnitList(this, listOption, unitSelector.transform);
                _unitList = unitList;

                // ソートフィルタ
                _listFilter.OnApplySort = ApplyUnitSort;
                // From here on the filter calls back into this panel's sort and filter methods
                // when the user changes them.
                _listFilter.OnApplyFilters = ApplyUnitFilters;
            }

            // Clears the previous selection, destroying its icons, and empties the newly deployed
            // lists.
            Reset();

            SceneModel.FindModel<PartyPageModel>();
            // Candidates are every sellable unit except the base; the base is then inserted at
            // index 0 so it is listed, and the sort callback keeps it at the front.
            var sellableUnitList = UnitService.Instance.GetAllUnits()
                                                            .FindAll(unit => UnitService.Instance.IsSellableUnit(unit))
                                                            .Where(x => x.PlayerUnitId != baseUnit.PlayerUnitId) // 自分自身は除外
                                                            .ToList();
            sellableUnitList.Insert(0, baseUnit);

            // The sort type is read under a per-type key with RarityDesc as fallback; it is
            // applied before the list is filled and stamped on each row below.
            var currentSortType = _listFilter.GetCurrentSortType( $"{GetType().Name}_Unit", PlayerDataSortType.RarityDesc );
            ApplyUnitSort(currentSortType);
            _listFilter.SetFiltersAndExcute(_unitFilters);

            var units = _unitList.InitializeUnits(sellableUnitList, WrapUnitListViewData.UsingSituationEnum.EnhanceSelectRight, false);
            foreach (var unit in units)
            {
                unit.SortType = currentSortType;
                unit.ButtonIntertractable = IsEnhancePossibleUnit(unit);  // 強化条件を満たしていない場合ボタンをOFF

                // IsBase is decided by PlayerUnitId.
                unit.IsBase = unit.Unit.PlayerUnitId == baseUnit.PlayerUnitId;
                // A click toggles the row; SelectUnit and UnselectUnit then refresh every row's
                // enabled state through UpdateSelectionMaterial.
                unit.OnClick = (data) => {
                    if (!data.IsSelected)
                    {
                        SelectUnit(data);
                    }
                    else
                    {
                        UnselectUnit(data);
                    }
                };
            }

            // Sends the empty selection to the enhance panel and computes the first enabled
            // states.
            UpdateSelectionMaterial();

        }

        /// <summary>
        /// Same flow as LoadUnitPanel for a guardian base; the tab toggles end up hidden with the
        /// entity list showing.
        /// </summary>
        public async void LoadGuardianPanel(GuardianEntity baseGuardian)
        {
            BaseEntity = baseGuardian;
            EnhanceType = EnhanceTargetType.Guardian;
            UnloadDeployedComponent();
            InitilalizeSelectorByType();

            if (_listFilter == null)
            {
                _listFilter = await SingletonMonoBehaviour<Gemini.Resource.Cache.ListPrefabCache>.Instance.DeployListFilter(this, new LayoutOption(), listFilterArea.transform);
                _listFilter.Reset(PlayerDataType.Guardian);
            }

            if (_guardianList == null)
            {
                var listOption = new ListLayoutOption() { Width = 765 };
                var guardianList = await SingletonMonoBehaviour<Gemini.Resource.Cache.ListPrefabCache>.Instance.DeployWrapGuardianList(this, listOption, unitSelector.transform);
                _guardianList = guardianList;

                // ソートフィルタ
                _listFilter.OnApplySort = ApplyGuardianSort;
                _listFilter.OnApplyFilters = ApplyGuardianFilters;
            }

            Reset();
            var partyModel = SceneModel.FindModel<PartyPageModel>();
            // Candidates are sellable guardians with the base's GuardianId other than the base,
            // which is inserted at index 0.
            var sellableGuardianList = GuardianService.Instance.GetAllGuardians()
                                                               .FindAll(g => partyModel.CanSellGuardian(g))
                                                               .Where(x => x.GuardianId == baseGuardian.GuardianId && x.PlayerGuardianId != baseGuardian.PlayerGuardianId) // 同じ名前且つ自分自身でないのみ
                                                               .ToList();
            sellableGuardianList.Insert(0, baseGuardian);

            // Guardians and accessories fall back to LevelDesc.
            var currentSortType = _listFilter.GetCurrentSortType( $"{GetType().Name}_Guardian", PlayerDataSortType.LevelDesc );
            ApplyGuardianSort(currentSortType);
            _listFilter.SetFiltersAndExcute(_guardianFilters);

            // Enabled state is not set in this loop; the UpdateSelectionMaterial call at the end
            // sets it through UpdateList.
            var guardians = _guardianList.InitializeGuardians(sellableGuardianList, WrapGuardianListViewData.UsingSituationEnum.EnhanceGuardian, false);
            foreach (var guardian in guardians)
            {
                guardian.IsBase = guardian.Guardian.PlayerGuardianId == baseGuardian.PlayerGuardianId;
                // Rows shown disabled can still be clicked to unselect, so any selected row can be
                // cleared by clicking it.
                guardian.OnClick = (data) => {
                    if (!data.ShowAsDisabled)
                    {
                        if (!data.IsSelected)
                        {
                            SelectGuardian(data);
                        }
                        else
                        {
                            UnselectGuardian(data);
                        }
                    }
                    else
                    {
                        if (data.IsSelected)
                        {
                            UnselectGuardian(data);
                        }
                    }
                };
            }

            UpdateSelectionMaterial();
        }

        /// <summary>
        /// Same flow for an accessory base; a long press on a row also opens its editable detail
        /// dialog.
        /// </summary>
        public async void LoadAccessoryPanel(AccessoryEntity baseAccessory)
        {
            BaseEntity = baseAccessory;
            EnhanceType = EnhanceTargetType.Accessory;
            UnloadDeployedComponent();
            InitilalizeSelectorByType();

            if (_listFilter == null)
            {
                _listFilter = await SingletonMonoBehaviour<Gemini.Resource.Cache.ListPrefabCache>.Instance.DeployListFilter(this, new LayoutOption(), listFilterArea.transform);
                _listFilter.Reset(PlayerDataType.Guardian);
            }

            if (_accessoryList == null)
            {
                var listOption = new ListLayoutOption() { Width = 765 };

                var accessoryList = await SingletonMonoBehaviour<Gemini.Resource.Cache.ListPrefabCache>.Instance.DeployWrapAccessoryList(this, listOption, unitSelector.transform);
                _accessoryList = accessoryList;

                _listFilter.OnApplySort = ApplyAccessorySort;
                _listFilter.OnApplyFilters = ApplyAccessoryFilters;
            }

            Reset();

            SceneModel.FindModel<PartyPageModel>();
            // Every accessory sharing the base's AccessoryId.
            var sameIdAccessoryList = AccessoryService.Instance.GetAllAccessoryInEntity()
                                                               .Where(a => a.AccessoryId == baseAccessory.AccessoryId)
                                                               .ToList();

            // Removes the stored entry with the base's primary key and puts baseAccessory itself
            // at index 0, so the base is listed once and is the very object the sort and filter
            // callbacks compare with BaseEntity. If no entry matches, FirstOrDefault yields null
            // and Remove leaves the list unchanged.
            var sameParkeyAccessory = sameIdAccessoryList.Where(a => a.GetPrimaryKey().Equals(baseAccessory.GetPrimaryKey())).FirstOrDefault();
            sameIdAccessoryList.Remove(sameParkeyAccessory);
            sameIdAccessoryList.Insert(0, baseAccessory);

            var currentSortType = _listFilter.GetCurrentSortType( $"{GetType().Name}_Accessory", PlayerDataSortType.LevelDesc );
            ApplyAccessorySort(currentSortType);
            _listFilter.SetFiltersAndExcute(_accessoryFilters);

            var accessories = _accessoryList.InitializeAccessories(sameIdAccessoryList, WrapAccessoryListViewData.UsingSituationEnum.MaterialSelect, false);
            foreach (var accessory in accessories)
            {
                accessory.ShowAsDisabled = !IsEnhancePossibleAccessory(accessory);  // 強化条件を満たしていない場合ボタンをOFF

                accessory.IsBase = accessory.Accessory.GetPrimaryKey().Equals(baseAccessory.GetPrimaryKey());
                accessory.OnClick = (data) => {
                    if (!data.ShowAsDisabled)
                    {
                        if (!data.IsSelected)
                        {
                            SelectAccessory(data);
                        }
                        else
                        {
                            UnselectAccessory(data);
                        }
                    }
                    else
                    {
                        if (data.IsSelected)
                        {
                            UnselectAccessory(data);
                        }
                    }
                };

                // Opens the detail view for the pressed accessory, passing the unit that holds it.
                accessory.OnLongClick = (data) => {
                    SceneModel.View.ShowDialog((object)new DetailDialogArgs() { dataId = (long)data.Accessory.PlayerAccessoryId,
                        playerUnitIdForAccessory = data.Accessory.PlayerUnitId,
                        dataType = DetailDataType.PlayerAccessory,
                        editable = true
                    });
                };
            }

            _accessoryList.ScrollToTop();
            UpdateSelectionMaterial();
        }

        /// <summary>
        /// 実行不可だったら灰色表示にするための条件判定
        /// </summary>
        /// <param name="materialData"></param>
        /// <returns></returns>
        private bool IsEnhancePossibleUnit(WrapUnitListViewData materialData)
        {
            // The checks run in order. A locked material or the base itself is never enabled. At
            // the selection limit only already-selected rows stay enabled. While the base would
            // stay below max level with the current picks, every row is enabled. Past that point a
            // same-UnitId row stays enabled only while the picks can still raise the slot count or
            // the burst medal level.
            var baseUnit = ((UnitEntity)BaseEntity);
            // 素材にロックがかかっていたら不可
            // 不可
            if (materialData.Unit.IsLock || materialData.Unit.PlayerUnitId == baseUnit.PlayerUnitId)
            {
                return false;
            }

            // 素材選択
            // もうGU枠が埋まっている場合は選択解除のみ可能
            if (HasMaxSelected)
            {
                return materialData.IsSelected;
            }

            // もう最大レベルなら超え可否判定
            if (!EnhanceUnitService.Instance.IsMaxLevel((UnitEntity)BaseEntity, SelectedEntityList.ToList(), SelectedMaterialList))
            {
                // 最大レベルじゃなかったら必ず可能
                return true;
            }

            // 素材とベースが同じ場合
            if (baseUnit.PlayerUnitId == materialData.Unit.PlayerUnitId)
            {
                return false;
            }

            // Example: base SlotCount 2 and BurstMedalLevel 3, with two selected same-UnitId units
            // at burst level 1, gives a sum of 2; the slot count 2 + 2 = 4 is under 5, so the row
            // stays enabled.
            if (baseUnit.UnitId == materialData.Unit.UnitId)
            {
                // 互いの選択されたかまけらバーストメダル個数の合計を求める
                var selectedItemPlusValue = _selectedItemList.Where(item => item.IsUnit && ((WrapUnitListViewData)item.Data).Unit.UnitId == baseUnit.UnitId)
                                                             .Sum(item => ((WrapUnitListViewData)item.Data).Unit.BurstMedalLevel);

                bool isCanUpSlotCount = (baseUnit.SlotCount + selectedItemPlusValue) < 5;
                bool isCanUpBurstCount = (baseUnit.BurstMedalLevel + selectedItemPlusValue) < UnitEntity.MaxBurstMedalLevel;
                if (isCanUpSlotCount || isCanUpBurstCount)
                {
                    // どちらかが最大より低ければtrue
                    return true;
                }
            }

            // Otherwise only a selected row stays enabled, so it can still be deselected.
            return materialData.IsSelected;
        }

        private bool IsEnhancePossibleGuardian(WrapGuardianListViewData guardian)
        {
            // Rules in order: the base and guardians that CanSellGuardian rejects are disabled; at
            // the selection limit only selected rows stay enabled; a material already at max level
            // on its own (checked with an empty list) is disabled; the rest are enabled while the
            // base with the current picks is below max level.
            var baseGuardian = ((GuardianEntity)BaseEntity);

            // 不可
            if (guardian.Guardian.PlayerGuardianId == baseGuardian.PlayerGuardianId)
            {
                return false;
            }

            // 不可
            if (!PartyPageModel.CanSellGuardian(guardian.Guardian))
            {
                return false;
            }

            // 素材選択
            // もうGU枠が埋まっている場合は選択解除のみ可能
            if (HasMaxSelected)
            {
                return guardian.IsSelected;
            }

            // 素材が最大強化可能値に達していたら不可
            if (EnhanceGuardianService.Instance.IsMaxLevel(guardian.Guardian, new List<IEnhanceableEntity>()))
            {
                return false;
            }

            // もう最大レベルなら超え可否判定
            if (!EnhanceGuardianService.Instance.IsMaxLevel((GuardianEntity)BaseEntity, SelectedEntityList.ToList()))
            {
                // 最大レベルじゃなかったら必ず可能
                return true;
            }

            // When the base is full and the limit is not reached, selected rows also show
            // disabled; the row's click handler still lets them be unselected.
            return false;
        }

        private bool IsEnhancePossibleAccessory(WrapAccessoryListViewData accessory)
        {
            // Same rule chain as IsEnhancePossibleGuardian, with the base matched by primary key
            // and sellability taken from CanSellAccessory.
            var baseAccessory = ((AccessoryEntity)BaseEntity);

            // ベースと同じアバター選んだら灰色表示
            if (accessory.Accessory.GetPrimaryKey().Equals(baseAccessory.GetPrimaryKey()))
            {
                return false;
            }

            // 編成条件から選べない
            if (!PartyPageModel.CanSellAccessory(accessory.Accessory))
            {
                return false;
            }

            // 素材選択
            // もうGU枠が埋まっている場合は選択解除のみ可能
            if (HasMaxSelected)
            {
                return accessory.IsSelected;
            }

            // 素材が最大強化可能値に達していたら不可
            if (EnhanceAccessoryService.Instance.IsMaxLevel(accessory.Accessory, new List<IEnhanceableEntity>()))
            {
                return false;
            }

            // もう最大レベルなら超え可否判定
            if (!EnhanceAccessoryService.Instance.IsMaxLevel((AccessoryEntity)BaseEntity, SelectedEntityList.ToList()))
            {
                // 最大レベルじゃなかったら必ず可能
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stamps the sort type on every row, then sorts. The callback's OrderBy keys rows "0" for
        /// the base, "1" for other units with the base's UnitId and "2" for the rest;
        /// Enumerable.OrderBy is stable, so each group keeps the order it arrived in.
        /// </summary>
        protected void ApplyUnitSort(PlayerDataSortType sortType)
        {
            foreach(var data in _unitList.GetAllData())
            {
                data.SortType = sortType;
            }

            // 名前順→レベル順→全体ソートの順で適用する
            _unitList.ApplyMutipleSort(new[] { PlayerDataSortType.NameAsc, PlayerDataSortType.LevelDesc, PlayerDataSortType.IdAsc, sortType }, (list) => {
                return list.OrderBy(data => {
                    var unit = ((WrapUnitListViewData)data).Unit;
                    var baseUnit = ((UnitEntity)BaseEntity).UnitId;
                    if(unit != (UnitEntity)BaseEntity)
                    {
                       if(unit.UnitId != ((UnitEntity)BaseEntity).UnitId)
                       {
                            return "2";
                       }
                       return "1";
                    }
                    return "0";
                });
            });
        }

        /// <summary>
        /// Stores the filter set for the next load, then filters with it while letting the base row
        /// always pass, so the base never drops out of the list.
        /// </summary>
        protected void ApplyUnitFilters(IEnumerable<PlayerDataFilterType> filters)
        {
            _unitFilters = filters;
            var filterCallback = _unitList.GetFilterCallbackByFilterTypes(filters);
            _unitList.ApplyFilters(data => {
                // ベースユニットを除外
                return ((WrapUnitListViewData)data).Unit != (UnitEntity)BaseEntity ?
                  filterCallback(data) : true;
            });
        }

        /// <summary>
        /// Keys 0 for the base and 1 for the rest, so the stable OrderBy moves the base to the
        /// front and leaves the others in sorted order.
        /// </summary>
        protected void ApplyGuardianSort(PlayerDataSortType sortType)
        {
            _guardianList.ApplySort(sortType, (list) => {
                return list.OrderBy(data => ((WrapGuardianListViewData)data).Guardian != (GuardianEntity)BaseEntity ? 1 : 0);
            });
        }

        /// <summary>
        /// Stored statically so that LoadGuardianPanel applies the same set again next time.
        /// </summary>
        protected void ApplyGuardianFilters(IEnumerable<PlayerDataFilterType> filters)
        {
            _guardianFilters = filters;
            var filterCallback = _guardianList.GetFilterCallbackByFilterTypes(filters);
            _guardianList.ApplyFilters(data => {
                // ベースガーディアンを除外
                return ((WrapGuardianListViewData)data).Guardian != (GuardianEntity)BaseEntity ?
                    filterCallback(data) : true;
            });
        }

        protected void ApplyAccessorySort(PlayerDataSortType sortType)
        {
            _accessoryList.ApplySort(sortType, (list) => {
                return list.OrderBy(data => ((WrapAccessoryListViewData)data).Accessory != (AccessoryEntity)BaseEntity ? 1 : 0);
            });
        }

        protected void ApplyAccessoryFilters(IEnumerable<PlayerDataFilterType> filters)
        {
            _accessoryFilters = filters;
            var filterCallback = _accessoryList.GetFilterCallbackByFilterTypes(filters);
            _accessoryList.ApplyFilters(data => {
                // ベースアクセサリーを除外
                return ((WrapAccessoryListViewData)data).Accessory != (AccessoryEntity)BaseEntity ?
                    filterCallback(data) : true;
            });
        }

        /// <summary>
        /// Central refresh after any selection change. It builds a MaterialInfo from the selected
        /// entities, item counts and base, shows it on the enhance panel, updates the dialog's
        /// command for the current type, and finally recomputes row enabled states.
        /// </summary>
        private void UpdateSelectionMaterial()
        {
            var partyModel = SceneModel.FindModel<PartyPageModel>();

            var materialInfo = new MaterialInfo(SelectedEntityList, SelectedMaterialList, BaseEntity);
            switch(EnhanceType)
            {
                case EnhanceTargetType.Unit:
                    partyModel.EnhancePanel.ShowUnitDetailPanel(materialInfo);
                    materialSelector.UpdateMaterialPanels();
                    ((PartyEnhanceUnitDialog)Deployer).UpdateUnitEnhanceCommand();
                    break;
                // For guardians and accessories, the command update is told whether the base's
                // plus value is already at its max.
                case EnhanceTargetType.Guardian:
                    partyModel.EnhancePanel.ShowNotUnitDetailPanel(materialInfo);
                    ((PartyEnhanceUnitDialog)Deployer).UpdateEnhanceCommand(((GuardianEntity)BaseEntity).IsMaxPlusValue());
                    break;
                case EnhanceTargetType.Accessory:
                    partyModel.EnhancePanel.ShowNotUnitDetailPanel(materialInfo);
                    ((PartyEnhanceUnitDialog)Deployer).UpdateEnhanceCommand(((AccessoryEntity)BaseEntity).IsMaxPlusValue());
                    break;
            }
            UpdateList();
        }

        /// <summary>
        /// Rows are checked again against the new selection. Only the list for EnhanceType is
        /// touched, and a null list is skipped, which covers calls made before a list is deployed.
        /// </summary>
        private void UpdateList()
        {
            if(EnhanceType == EnhanceTargetType.Unit && _unitList!=null)
            {
                foreach(var unit in _unitList.GetAllData())
                {
                    unit.ButtonIntertractable = IsEnhancePossibleUnit(unit);
                }
            }
            if(EnhanceType == EnhanceTargetType.Guardian && _guardianList != null)
            {
                foreach(var unit in _guardianList.GetAllData())
                {
                    unit.ShowAsDisabled = !IsEnhancePossibleGuardian(unit);
                }
            }
            if(EnhanceType == EnhanceTargetType.Accessory && _accessoryList != null)
            {
                foreach(var unit in _accessoryList.GetAllData())
                {
                    unit.ShowAsDisabled = !IsEnhancePossibleAccessory(unit);
                }
            }
        }
        /// <summary>
        /// Used when loading a panel: drops the selection and empties whichever lists are deployed.
        /// </summary>
        private void Reset()
        {
            ResetSelection();

            _unitList?.Clear();
            _accessoryList?.Clear();
            _guardianList?.Clear();
        }

        /// <summary>
        /// Entity entries also clear their row's selected state, while item entries have no row.
        /// Every entry's icon is destroyed before the collection is cleared, and then the panel and
        /// row states are refreshed.
        /// </summary>
        private void ResetSelection()
        {
            foreach(var item in _selectedItemList)
            {
                if(!item.IsMaterial)
                {
                    item.Data.Unselect();
                }
                Destroy(item.LeftDisplayGameObject);
            }
            _selectedItemList.Clear();

            UpdateSelectionMaterial();
        }

        /// <summary>
        /// 指定したIdの素材が何個選択されているかを取得する
        /// </summary>
        /// <returns></returns>
        public int GetSelectedMaterialCount( long materialId )
        {
            // Returns Num of the first item entry with this MaterialId; SelectMaterial keeps at
            // most one such entry.
            return _selectedItemList.FirstOrDefault( m => m.IsMaterial && m.MaterialId == materialId ).Num;
        }

        private ItemIcon MakeMaterialIcon(EnhanceItemEntity item, Transform parent)
        {
            var icon = SingletonMonoBehaviour<Gemini.Resource.Cache.CommonComponentPrefabCache>.Instance
                                                          .MakeItemIcon(parent, item, false, true, null);
            // Clicking a selected item's icon removes one of that item through UnselectMaterial.
            icon.OnClick = (_item) => {
                UnselectMaterial(_item);
            };
            return icon;
        }

        public bool TryAutoSelectMaterial(bool isDescending)
        {
            // 経験値順、属性一致、ID順で選択する
            var unit = (UnitEntity)BaseEntity;
            // Items are ordered by experience for the base unit (highest first when isDescending,
            // otherwise lowest first by negating), then items whose attribute matches the base's
            // battle attribute, then by Id. With no items held it returns false and leaves the
            // selection alone.
            var itemList = EnhanceUnitService.Instance.GetHavingEnhanceItems().OrderByDescending(e => isDescending ? EnhanceUnitService.Instance.GetExpValue(unit, e) : -EnhanceUnitService.Instance.GetExpValue(unit, e))
                                                                              .ThenByDescending(e => (int)e.EnhanceItemAttribute == (int)unit.BattleAttribute)
                                                                              .ThenBy(e => e.Id)
                                                                              .ToArray();
            if(itemList.Count() < 1)
            {
                return false;
            }

            // For units this clears only the active tab's entries, so units picked on the other
            // tab are kept when the item tab is active.
            UnselectAll();

            var entityList = SelectedEntityList.ToList();
            // Each item is added with as many as needed to reach max level, capped by the quantity
            // held, and the loop stops once the base would be at max level. Example: if the first
            // item alone fills the base, only that item is selected.
            foreach(var item in itemList)
            {
                SelectMaterial(item, true);
                if(EnhanceUnitService.Instance.IsMaxLevel(unit, entityList, SelectedMaterialList))
                {
                    break;
                }
            }
            UpdateSelectionMaterial();

            return true;
        }

        /// <summary>
        /// Adds one of an item, or with isMax the count that takes the base to max level. At the
        /// selection limit it returns without change, even for an item that is already selected.
        /// </summary>
        public void SelectMaterial(EnhanceItemEntity item, bool isMax = false)
        {
            if(HasMaxSelected)
            {
                return;
            }

            // The icon is built up front; if the item is already selected, this new icon is
            // destroyed and only the count changes.
            var selectedItem = new SelectedItem
            {
                MaterialId = item.Id,
                Name = item.Name,
                ItemRarity = item.Rarity,
                LeftDisplayGameObject = MakeMaterialIcon(item, selectedRoot).gameObject,
                Num = 1
            };

            if(isMax)
            {
                // The item's own current count is left out, so ToMaxLevelMaterialNum works out the
                // full amount needed from this item rather than an increment.
                var selfExceptedList = SelectedMaterialList.Where(it => it.Key != item.Id)
                                                           .ToDictionary(it => it.Key, it => it.Value);
                var toMaxLevelNum = EnhanceUnitService.Instance.ToMaxLevelMaterialNum((UnitEntity)BaseEntity, SelectedEntityList.ToList(), selfExceptedList, item);
                // Clamped to the held quantity and then to 9999. Example: if 40 are needed but 25
                // are held, Num becomes 25.
                toMaxLevelNum = Mathf.Clamp(toMaxLevelNum, 0, item.Quantity);
                selectedItem.Num = Mathf.Clamp(toMaxLevelNum, 0, 9999);
            }

            var index = _selectedItemList.FirstIndex(it => it.MaterialId == selectedItem.MaterialId && it.IsMaterial);
            if (index != null)
            {
                // 存在していたら更新
                var data = _selectedItemList[(int)index];
                // With isMax the count is replaced rather than added to.
                data.Num = isMax ? selectedItem.Num : data.Num + 1;
                Destroy(selectedItem.LeftDisplayGameObject);
                _selectedItemList[(int)index] = data;
            }
            else
            {
                // なかったら追加
                var coll = _selectedItemList.ToList();
                // The insert position is the new entry's index among item entries ordered by
                // rarity, then MaterialId. Example: with items of rarity 1 and 3 selected, a
                // rarity 2 item goes to index 1.
                coll.Add(selectedItem);
                // レアリティ順で並び替える
                var insertIndex = (int)coll.Where(it => it.IsMaterial)
                                             .OrderBy(it => it.ItemRarity)
                                             .ThenBy(it => it.MaterialId)
                                             .ToList()
                                             .FirstIndex(selectedItem);
                _selectedItemList.Insert(insertIndex, selectedItem);
            }

            UpdateSelectionMaterial();
        }

        /// <summary>
        /// Removes one of an item, or with isMin sets its count to 1. At zero the entry and its
        /// icon are removed; an item that is not selected is ignored and nothing is refreshed.
        /// </summary>
        public void UnselectMaterial(IItemEntity entity, bool isMin = false)
        {
            var index = _selectedItemList.FirstIndex(item => item.IsMaterial && item.MaterialId == entity.Id);
            if (index != null)
            {
                var data = _selectedItemList[(int)index];
                data.Num = isMin ? 1 : data.Num - 1;
                if (data.Num <= 0)
                {
                    Destroy(_selectedItemList[(int)index].LeftDisplayGameObject);
                    _selectedItemList.RemoveAt((int)index);
                }
                else
                {
                    _selectedItemList[(int)index] = data;
                }
                UpdateSelectionMaterial();
            }
        }

        /// <summary>
        /// For units it clears only the entries the active tab shows, either unit picks or item
        /// picks; for the other types it drops the whole selection.
        /// </summary>
        public void UnselectAll()
        {
            if(EnhanceType == EnhanceTargetType.Unit)
            {
                ReactiveCollection<SelectedItem> target = null;
                // タブ状態によってフィルターを分ける
                if(IsActiveUnitTab)
                {
                    // Copies into a new collection, so removing from _selectedItemList inside the
                    // loop does not change the sequence being iterated.
                    target = _selectedItemList.Where(it => it.IsUnit).ToReactiveCollection();
                }
                else
                {
                    target = _selectedItemList.Where(it => it.IsMaterial).ToReactiveCollection();
                }

                foreach (var item in target)
                {
                    if(item.IsUnit)
                    {
                        item.Data.Unselect();
                    }
                    // The icon is destroyed here, as in ResetSelection.
                    Destroy(item.LeftDisplayGameObject);
                    _selectedItemList.Remove(item);
                }
                UpdateSelectionMaterial();
                return;
            }

            ResetSelection();
        }

        #region ユニット
        /// <summary>
        /// The base unit, or a missing base, is refused by making its row unclickable. Otherwise it
        /// skips when the limit is reached or this row is already selected, then marks the row,
        /// adds an icon whose click unselects it, and refreshes.
        /// </summary>
        private void SelectUnit(WrapUnitListViewData data)
        {
            var baseUnit = BaseEntity as UnitEntity;
            if (baseUnit == null || baseUnit.PlayerUnitId == data.Unit.PlayerUnitId)
            {
                // 選択できないように押せなくする
                data.ButtonIntertractable = false;
                return;
            }

            if (HasMaxSelected || _selectedItemList.Any(i => i.Data == data))
            {
                return;
            }

            data.Select();

            UnitIcon icon = UnitIcon.GetInstance(data.Unit, selectedRoot, true, true);
            var selectedItem = new SelectedItem
            {
                Data = data,
                LeftDisplayGameObject = icon.gameObject,
            };
            _selectedItemList.Add(selectedItem);
            icon.OnClick = (_unit, _icon) => {
                UnselectUnit(data);
            };

            UpdateSelectionMaterial();
        }

        /// <summary>
        /// The row is always unselected. The entry is found by PlayerUnitId, and the refresh runs
        /// only when an entry was removed.
        /// </summary>
        private void UnselectUnit(WrapUnitListViewData data)
        {
            data.Unselect();
            var idx = _selectedItemList.FirstIndex(item => {
                var unit = item.Data as WrapUnitListViewData;
                return unit != null && item.IsUnit && data.Unit.PlayerUnitId == unit.Unit.PlayerUnitId;
            });
            if (idx != null)
            {
                Destroy(_selectedItemList[(int)idx].LeftDisplayGameObject);
                _selectedItemList.RemoveAt((int)idx);
                UpdateSelectionMaterial();
            }
        }

        /// <summary>
        /// 自動的に適したユニットを選択
        /// </summary>
        /// <returns></returns>
        public bool TryAutoSelectUnit()
        {
            // Picks same-UnitId units whose burst medal levels fill the base's remaining room. It
            // returns false, with the selection untouched, when the base is already at
            // MaxBurstMedalLevel or no candidate exists.
            var baseUnit = (UnitEntity)BaseEntity;

            if (baseUnit.BurstMedalLevel >= UnitEntity.MaxBurstMedalLevel)
            {
                return false;
            }

            // Each candidate alone must fit in the remaining room, must not be the base and must
            // be sellable; sorting by highest burst level first makes GetEnhanceIndexes try the
            // largest values first.
            var sameCharaUnitList = _unitList.GetAllData().Where(it => 
                                                                    it.Unit.UnitId == baseUnit.UnitId
                                                                    && it.Unit.PlayerUnitId != baseUnit.PlayerUnitId
                                                                    && baseUnit.BurstMedalLevel + it.Unit.BurstMedalLevel <= UnitEntity.MaxBurstMedalLevel // 個別で最大値チェック
                                                                    && UnitService.Instance.IsSellableUnit(it.Unit)
                                                                    )
                                                        .OrderByDescending(it => it.Unit.BurstMedalLevel)
                                                        .ToArray();

            if (sameCharaUnitList.Count() <= 0)
            {
                return false;
            }

            UnselectAll();

            var plusValues = sameCharaUnitList.Select(it => it.Unit.BurstMedalLevel.Value).ToList();
            // Example: a base at burst level 2 with a maximum of 5 leaves 3; candidates at levels
            // 2, 2 and 1 give indices 0 and 2, since 2 + 1 = 3.
            var indexs = GetEnhanceIndexes(plusValues, UnitEntity.MaxBurstMedalLevel - baseUnit.BurstMedalLevel);
            foreach(var index in indexs)
            {
                var unit = sameCharaUnitList.ElementAt(index);
                // SelectUnit still applies its own limit and duplicate checks.
                SelectUnit(unit);
            }

            UpdateSelectionMaterial();

            return true;
        }
        #endregion

        #region ガーディアン
        /// <summary>
        /// Skips at the limit or when this row is already selected; otherwise it marks the row,
        /// adds an icon that unselects on click, and refreshes.
        /// </summary>
        private void SelectGuardian(WrapGuardianListViewData data)
        {
            if (HasMaxSelected || _selectedItemList.Any(i => i.Data == data))
            {
                return;
            }

            data.Select();

            GuardianIcon icon = GuardianIcon.GetInstance(data.Guardian, selectedRoot, GuardianIcon.UsingSituation.EnhanceList);
            var selectedItem = new SelectedItem
            {
                Data = data,
                LeftDisplayGameObject = icon.gameObject,
            };
            _selectedItemList.Add(selectedItem);
            icon.OnClick = (_) => {

                UnselectGuardian(data);
            };

            UpdateSelectionMaterial();
        }

        /// <summary>
        /// Matched by PlayerGuardianId; the row is unselected even when no entry exists.
        /// </summary>
        private void UnselectGuardian(WrapGuardianListViewData data)
        {
            data.Unselect();
            var idx = _selectedItemList.FirstIndex(item => {
                var guardian = item.Data as WrapGuardianListViewData;
                return guardian != null && item.IsGuardian && data.Guardian.PlayerGuardianId == guardian.Guardian.PlayerGuardianId;
            });
            if (idx != null)
            {
                Destroy(_selectedItemList[(int)idx].LeftDisplayGameObject);
                _selectedItemList.RemoveAt((int)idx);
                UpdateSelectionMaterial();
            }
        }

        public bool TryAutoSelectGuardian()
        {
            // Picks same-GuardianId guardians whose plus values fill the room up to MaxPlusValue,
            // with each material worth its PlusValue plus 1. It returns false when the base is
            // full or no candidate fits.
            var baseGuardian = (GuardianEntity)BaseEntity;

            if (baseGuardian.PlusValue >= baseGuardian.MaxPlusValue)
            {
                return false;
            }

            var partyModel = SceneModel.FindModel<PartyPageModel>();
            // A candidate fits when the base's plus, its own plus and 1 together stay within the
            // candidate's MaxPlusValue.
            var sameCharaGuardianList = _guardianList.GetAllData().Where(it =>
                                                                    it.Guardian.GuardianId == baseGuardian.GuardianId
                                                                    && it.Guardian.PlayerGuardianId != baseGuardian.PlayerGuardianId
                                                                    // 選択済みの+値の合計がlimitを超えたらダメ
                                                                    && baseGuardian.PlusValue + it.Guardian.PlusValue + 1 <= it.Guardian.MaxPlusValue
                                                                    && partyModel.CanSellGuardian(it.Guardian)
                                                                    )
                                                        .OrderByDescending(it => it.Guardian.PlusValue)
                                                        .ToArray();

            if (sameCharaGuardianList.Count() <= 0)
            {
                return false;
            }

            // Unlike the unit path, this drops the whole selection.
            ResetSelection();

            // Example: base plus 2 with MaxPlusValue 10 leaves 8; candidates at plus 4, 2 and 0
            // are worth 5, 3 and 1, and GetEnhanceIndexes returns indices 0 and 1, since 5 + 3 =
            // 8.
            var plusValues = sameCharaGuardianList.Select(it => it.Guardian.PlusValue.Value + 1).ToList();
            var indexs = GetEnhanceIndexes(plusValues, baseGuardian.MaxPlusValue - baseGuardian.PlusValue);
            foreach (var index in indexs)
            {
                var unit = sameCharaGuardianList.ElementAt(index);
                SelectGuardian(unit);
            }

            UpdateSelectionMaterial();
            return true;
        }
        #endregion

        #region アクセサリー
        /// <summary>
        /// Applies the same limit and duplicate checks as the other Select methods. The new icon
        /// then gets z set to 0 and a scale of 1 under selectedRoot.
        /// </summary>
        private void SelectAccessory(WrapAccessoryListViewData data)
        {
            if (HasMaxSelected || _selectedItemList.Any(i => i.Data == data))
            {
                return;
            }

            data.Select();

            var icon = AccessoryIcon.GetInstance(data.Accessory, selectedRoot, AccessoryIcon.UsingSituationType.MaterialSelect, true);

            var trans = icon.GetComponent<RectTransform>();
            var localPosition = trans.localPosition;
            localPosition.z = 0;
            trans.localPosition = localPosition;
            trans.localScale = new Vector3(1, 1, 1);

            var selectedItem = new SelectedItem
            {
                Data = data,
                LeftDisplayGameObject = icon.gameObject
            };
            _selectedItemList.Add(selectedItem);
            icon.OnClick = (_) => UnselectAccessory(data);

            UpdateSelectionMaterial();
        }

        /// <summary>
        /// Matched by primary key rather than by row object.
        /// </summary>
        private void UnselectAccessory(WrapAccessoryListViewData data)
        {
            data.Unselect();
            var idx = _selectedItemList.FirstIndex(item => {
                var accessory = item.Data as WrapAccessoryListViewData;
                return accessory != null && item.IsAccessory && data.Accessory.GetPrimaryKey().Equals(accessory.Accessory.GetPrimaryKey());
            });
            if (idx != null)
            {
                Destroy(_selectedItemList[(int)idx].LeftDisplayGameObject);
                _selectedItemList.RemoveAt((int)idx);
                UpdateSelectionMaterial();
            }
        }

        public bool TryAutoSelectAccessory()
        {
            // Same scheme as TryAutoSelectGuardian, keyed on AccessoryId; the base is excluded by
            // comparing with baseAccessory using !=.
            var baseAccessory = (AccessoryEntity)BaseEntity;

            if (baseAccessory.PlusValue >= baseAccessory.MaxPlusValue)
            {
                return false;
            }

            var partyModel = SceneModel.FindModel<PartyPageModel>();
            var sameCharaAccessoryList = _accessoryList.GetAllData().Where(it =>
                                                                    it.Accessory.AccessoryId == baseAccessory.AccessoryId
                                                                    && it.Accessory != baseAccessory    // ベースじゃないアバター
                                                                    // 選択済みの+値の合計がlimitを超えたらダメ
                                                                    && baseAccessory.PlusValue + it.Accessory.PlusValue + 1 <= it.Accessory.MaxPlusValue
                                                                    && partyModel.CanSellAccessory(it.Accessory)
                                                                    )
                                                        .OrderByDescending(it => it.Accessory.PlusValue)
                                                        .ToArray();

            if (sameCharaAccessoryList.Count() <= 0)
            {
                return false;
            }

            ResetSelection();

            var plusValues = sameCharaAccessoryList.Select(it => it.Accessory.PlusValue.Value + 1).ToList();
            var indexs = GetEnhanceIndexes(plusValues, baseAccessory.MaxPlusValue - baseAccessory.PlusValue);
            foreach (var index in indexs)
            {
                var unit = sameCharaAccessoryList.ElementAt(index);
                SelectAccessory(unit);
            }

            UpdateSelectionMaterial();
            return true;
        }
        #endregion

        /// <summary>
        /// Undeploys the filter and all three lists and nulls them, so the next load deploys fresh
        /// ones for its type.
        /// </summary>
        private void UnloadDeployedComponent()
        {
            _listFilter?.Undeploy(true);
            _listFilter = null;
            _unitList?.Undeploy(true);
            _unitList = null;
            _guardianList?.Undeploy(true);
            _guardianList = null;
            _accessoryList?.Undeploy(true);
            _accessoryList = null;
        }

        /// <summary>
        /// Setting isOn runs the toggle handlers wired in OnPanelDeploy when the value changes.
        /// Units open on the item tab with both tabs visible; guardians and accessories show the
        /// entity list with the tabs hidden.
        /// </summary>
        private void InitilalizeSelectorByType()
        {
            switch(EnhanceType)
            {
                case EnhanceTargetType.Unit:
                    unitSelectorToggle.isOn = false;
                    materialSelectorToggle.isOn = true;
                    unitSelectorToggle.gameObject.SetActive(true);
                    materialSelectorToggle.gameObject.SetActive(true);
                    break;
                case EnhanceTargetType.Guardian:
                case EnhanceTargetType.Accessory:
                    unitSelectorToggle.isOn = true;
                    materialSelectorToggle.isOn = false;
                    unitSelectorToggle.gameObject.SetActive(false);
                    materialSelectorToggle.gameObject.SetActive(false);
                    break;
            }
        }

        /// <summary>
        /// Limit on selection entries: 9999 for units, where item entries also count, and 30 for
        /// guardians and accessories.
        /// </summary>
        private int GetMaxCount()
        {
            // アイテムは無限にしたい要望有、一時的に上限を9999にする
            if (EnhanceType == EnhanceTargetType.Unit)
            {
                return 9999;
            }
            return 30;
        }

        /// <summary>
        /// 経験値を重複を許して入れることで入力した中の任意の値を作れる組み合わせのIndex群を返す
        /// </summary>
        /// <param name="plusValues"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        private List<int> GetEnhanceIndexes(IReadOnlyList<int> plusValues, int max)
        {

            // For each start index i, it walks the values from i onward and greedily keeps each
            // one that still fits under max, skipping those that would overflow. The first start
            // whose sum hits max exactly, or that gathers MaxSelectedCount indices, wins.
            // Otherwise the start with the largest sum wins, the earliest one on ties.
            List<List<int>> enableIndices = new List<List<int>>();
            // matVals[i] and enableIndices[i] hold the sum and the kept indices for start i.
            List<int> matVals = new List<int>(); // 開始位置ごとの合計値
            int fitIndex = -1;

            for (int i = 0; i < plusValues.Count(); i++)     // i : 組み合わせの開始インデックス
            {
                matVals.Add(0);      //インデックス０を追加
                enableIndices.Add(new List<int>());

                //まとめてCalc
                {
                    int stock = 0;

                    for (int j = i; j < plusValues.Count(); j++) //開始インデックスから終わるまで繰り返し
                    {
                        var plusValue = plusValues.ElementAt(j);
                        if (stock + plusValue <= max) // 値を足してもmax以下ならば
                        {
                            stock += plusValue;   // stockに値を足す
                            matVals[i] = stock;
                            enableIndices[i].Add(j);
                        }
                        // Checked after every value, so a start stops as soon as it is full.
                        // Example: values 3, 2, 2, 1 with max 4, from start 0, keep 3, skip both
                        // 2s, keep 1 and stop at 4, giving indices 0 and 3.
                        if (stock == max || enableIndices[i].Count >= MaxSelectedCount)
                        {
                            fitIndex = i;
                            break;
                        }
                    }
                    if (fitIndex >= 0)
                    {
                        break;
                    }
                }
            }

            // Example without an exact fit: values 5 and 3 with max 4 give sums 3 and 3 for starts
            // 0 and 1, and IndexOf picks start 0, which returns index 1. Max needs a non-empty
            // list; the auto-select callers return early when they have no candidates.
            if (fitIndex < 0)
            {
                var maxVal = matVals.Max();
                fitIndex = matVals.IndexOf(maxVal);
            }

            if (fitIndex < 0)
            {
                return new List<int>();
            }

            return enableIndices[fitIndex];
        }
    }
    #endregion
}
