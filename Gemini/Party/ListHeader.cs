/*
 * Builds a list screen's header from a horizontal tab menu and three filter components (unit,
 * accessory, guardian) deployed into the filter area. Initialize chooses the tabs and must follow
 * OnDeploy, since it uses the tab menu without a null check. A tab index maps back to a ButtonType
 * through the list given to Initialize, and each change of the active type shows one filter and
 * hides the others. Callers attach sort and filter callbacks to each filter and observe
 * OnActiveButtonType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using Gemini.Resource.Cache;

namespace Gemini.Party
{
    /// <summary>
    /// 一覧管理画面のヘッダー部分コンポーネント
    /// </summary>
    public class ListHeader : DeployableComponentBase
    {
        /// <summary>
        /// Unselected (-1) marks a tab index with no matching type; the other values are also cast
        /// directly to tab indexes by the ActiveButtonType setter.
        /// </summary>
        public enum ButtonType
        {
            Unselected = -1,
            Unit = 0,
            Guardian = 1,
            Accessory = 2,
            Support = 3,
            Weapon = 4,
        }

        public enum ListType
        {
            Unit = 0,
            Guardian = 1,
            Accessory = 2,
            Weapon = 3,
        }

        // 子オブジェクト
        [SerializeField] RectTransform filterArea;

        // 状態
        private readonly ReactiveProperty<ButtonType> _activeButtonType = new ReactiveProperty<ButtonType>();
        private HorizontalTabMenu _tabMenu;
        private ListFilterComponent _listFilterForUnit;
        private ListFilterComponent _listFilterForAccessory;
        private ListFilterComponent _listFilterForGuardian;
        /// <summary>
        /// Tab titles are looked up per type; Unselected has no entry, so passing it to Initialize
        /// throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<ButtonType, string> ButtonTypeToTitles = new Dictionary<ButtonType, string>
        {
            {ButtonType.Unit, "ユニット"},
            {ButtonType.Guardian, "ガーディアン"},
            {ButtonType.Accessory, "装飾品"},
            {ButtonType.Support, "サポート"},
            {ButtonType.Weapon, "武器"}
        };
        public ListFilterComponent UnitFilterComponent => _listFilterForUnit;
        public ListFilterComponent AccessoryFilterComponent => _listFilterForAccessory;
        public ListFilterComponent GuardianFilterComponent => _listFilterForGuardian;

        public ButtonType ActiveButtonType
        {
            get => _activeButtonType.Value;
            set
            {
                _activeButtonType.Value = value;
                if (null != _tabMenu)
                {
                    // The enum value becomes the tab index, so it matches the tab position only
                    // when Initialize got the tabs in enum order from Unit; with tabs [Unit,
                    // Accessory], setting Accessory asks for index 2 of a two-tab menu.
                    _tabMenu.ActiveTabIndex = (int) value;
                }
            }
        }

        public IObservable<ButtonType> OnActiveButtonType => _activeButtonType;

        
        /// <summary>
        /// Tabs in display order, so a tab index picks its ButtonType; stays empty until Initialize
        /// receives tabs.
        /// </summary>
        List<ButtonType> CurrentButtonTypes = new List<ButtonType>();

        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <param name="tabTypes">表示するタブ</param>
        public void Initialize(ButtonType[] tabTypes = null, bool useFilter = true)
        {
            // Null or empty tabTypes hides the menu and leaves CurrentButtonTypes and the active
            // type unchanged.
            var activeTabs = tabTypes != null && tabTypes.Length > 0;
            _tabMenu.gameObject.SetActive(activeTabs);
            if (activeTabs)
            {
                CurrentButtonTypes.Clear();
                CurrentButtonTypes.AddRange(tabTypes);
                var tabTitles = tabTypes
                    .Select(t => ButtonTypeToTitles[t])
                    .ToList();
                _tabMenu.Initialize(tabTitles);
                // More than three tabs shrink each tab to 120 by 50.
                if (tabTypes.Count() > 3)
                {
                    _tabMenu.SetSize(new Vector2(120f, 50f));
                }

                // Each Initialize with tabs resets the selection to Unit, even when Unit is not
                // among them.
                ActiveButtonType = ButtonType.Unit;
            }

            // useFilter hides the whole filter area; the filter components stay deployed either
            // way.
            filterArea.gameObject.SetActive(useFilter);
        }

        /// <summary>
        /// フィルター適用時の処理コールバックを外から差し込み
        /// </summary>
        /// <param name="onApplySort"></param>
        /// <param name="onApplyFilters"></param>
        public void SetUnitSortFilter(Action<PlayerDataSortType> onApplySort, Action<IEnumerable<PlayerDataFilterType>> onApplyFilters)
        {
            // Replaces any earlier callbacks on the unit filter only; the filter exists only after
            // OnDeploy.
            _listFilterForUnit.OnApplySort = onApplySort;
            _listFilterForUnit.OnApplyFilters = onApplyFilters;
        }

        /// <summary>
        /// フィルター適用時の処理コールバックを外から差し込み
        /// </summary>
        /// <param name="onApplySort"></param>
        /// <param name="onApplyFilters"></param>
        public void SetAccessorySortFilter(Action<PlayerDataSortType> onApplySort, Action<IEnumerable<PlayerDataFilterType>> onApplyFilters)
        {
            _listFilterForAccessory.OnApplySort = onApplySort;
            _listFilterForAccessory.OnApplyFilters = onApplyFilters;
        }

        /// <summary>
        /// フィルター適用時の処理コールバックを外から差し込み
        /// </summary>
        /// <param name="onApplySort"></param>
        /// <param name="onApplyFilters"></param>
        public void SetGuardianSortFilter(Action<PlayerDataSortType> onApplySort, Action<IEnumerable<PlayerDataFilterType>> onApplyFilters)
        {
            _listFilterForGuardian.OnApplySort = onApplySort;
            _listFilterForGuardian.OnApplyFilters = onApplyFilters;
        }

        public bool IsUnselected() => ButtonType.Unselected == _activeButtonType.Value;

        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // The tab menu is deployed once and survives OnUndeploy, while the filters are
            // recreated after OnUndeploy clears them.
            if (null == _tabMenu)
            {
                _tabMenu = await SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.DeployHorizontalTabMenu(this, new LayoutOption());
            }

            if (null == _listFilterForUnit)
            {
                _listFilterForUnit = await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeployListFilter(this, new LayoutOption(), filterArea.transform);
                // Each filter is reset to its own data type right after it is deployed.
                _listFilterForUnit.Reset(PlayerDataType.Unit);
            }

            if (null == _listFilterForAccessory)
            {
                _listFilterForAccessory = await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeployListFilter(this, new LayoutOption(), filterArea.transform);
                _listFilterForAccessory.Reset(PlayerDataType.Accessory);
            }

            if (null == _listFilterForGuardian)
            {
                _listFilterForGuardian = await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeployListFilter(this, new LayoutOption(), filterArea.transform);
                _listFilterForGuardian.Reset(PlayerDataType.Guardian);
            }

            // A UniRx ReactiveProperty sends its current value on subscribe, so the default Unit
            // (0) shows the unit filter at once. Unselected also shows the unit filter, Weapon
            // shares the accessory filter, and Support matches no case, keeping the previous
            // visibility.
            _activeButtonType.Subscribe(buttonType =>
            {
                switch (buttonType)
                {
                    case ButtonType.Unselected:
                    case ButtonType.Unit:
                        _listFilterForUnit.gameObject.SetActive(true);
                        _listFilterForAccessory.gameObject.SetActive(false);
                        _listFilterForGuardian.gameObject.SetActive(false);
                        break;
                    case ButtonType.Guardian:
                        _listFilterForUnit.gameObject.SetActive(false);
                        _listFilterForAccessory.gameObject.SetActive(false);
                        _listFilterForGuardian.gameObject.SetActive(true);
                        break;
                    case ButtonType.Accessory:
                    case ButtonType.Weapon:
                        _listFilterForUnit.gameObject.SetActive(false);
                        _listFilterForAccessory.gameObject.SetActive(true);
                        _listFilterForGuardian.gameObject.SetActive(false);
                        break;
                }
            }).AddTo(gameObject);

            _tabMenu.OnActiveTabIndex.Subscribe(tabIndex =>
            {
                if (CurrentButtonTypes.Count > 0)
                {
                    // With tabs [Unit, Accessory], index 1 gives Accessory, and index 2 or -1
                    // gives Unselected. Tab changes are ignored while Initialize has not received
                    // any tabs.
                    _activeButtonType.Value = (ButtonType) (CurrentButtonTypes.Count > tabIndex && tabIndex >= 0 ? (int) CurrentButtonTypes[tabIndex] : -1);
                }
            }).AddTo(gameObject);
        }

        public override void OnUndeploy()
        {
            // Clearing the filters makes the next OnDeploy deploy new ones; the tab menu reference
            // is kept.
            _listFilterForUnit = null;
            _listFilterForAccessory = null;
            _listFilterForGuardian = null;
        }
    }
}
