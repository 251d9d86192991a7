/*
 * Sort and filter buttons for a list. A click passes through a Subject into ShowPanel, which opens
 * a ListFilterDialog seeded with the current sort and filters. The dialog's apply callbacks store
 * the choice and forward it through OnApplySort or OnApplyFilters. Sort choices live in a static
 * dictionary keyed by a caller-chosen string, so they persist across instances and deploys.
 * GetCurrentSortType must be called before a panel opens, because it sets the key that
 * CurrentSortType and SetSortTypeAndExecute require.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Gemini.Resource.Sound;

namespace Gemini
{
    public class ListFilterComponent : DeployableComponentBase
    {
        [SerializeField]
        private Button sortButton;

        [SerializeField]
        private Button filterButton;

        /// <summary>
        /// Carries true for the sort panel and false for the filter panel.
        /// </summary>
        private Subject<bool> _showPanelInvoker = new Subject<bool>();

        private PlayerDataType dataType;
        /// <summary>
        /// Stays null unless SetDialogCenter is called, in which case the dialog is shown with a
        /// centered anchor.
        /// </summary>
        private LayoutOption layout;
        private IFilterableList _list;

        /// <summary>
        /// Static, so every instance shares one stored sort per key for as long as the type is
        /// loaded.
        /// </summary>
        private static Dictionary<string, PlayerDataSortType> _memoriedSortInfo
            = new Dictionary<string, PlayerDataSortType>();

        private IEnumerable<PlayerDataFilterType> _currentPlayerDataFilterTypes;
        public IEnumerable<PlayerDataFilterType> CurrentPlayerDataFilterTypes
            => _currentPlayerDataFilterTypes;

        private string _savedSortTypeKey; // 先にGetCurrentSortTypeを呼ぶから、初期値の保存用に

        // ソート適用時のコールバック
        public System.Action<PlayerDataSortType> OnApplySort;

        // フィルター適用時のコールバック
        public System.Action<IEnumerable<PlayerDataFilterType>> OnApplyFilters;

        // フィルター非活性化対象の一覧
        private readonly PlayerDataType[] InvalidFilterPlayerDataTypeList = {
            PlayerDataType.Present,
            PlayerDataType.FishingNote,
            PlayerDataType.Friend,
            PlayerDataType.RaidQuest,
            PlayerDataType.ProfileDegree,
            // ソートはいるけど、フィルターは要らないやつ
        };

        //--------------------------------------------------------
        // Deployable
        public override Task OnDeploy(
            IDeployerComponent deployer, LayoutOption layoutOption = null)
        {
            // Each value starts ShowPanel from an async lambda; the subscription does not wait for
            // the dialog to finish.
            _showPanelInvoker.Subscribe(
                async isSort => await ShowPanel(isSort)
            );

            // The buttons are disabled if a tutorial is active at deploy time; the click handlers
            // also check again, since the tutorial state can change later.
            sortButton.interactable = !TutorialInfo.Instance.IsTutorialActive();
            filterButton.interactable = !TutorialInfo.Instance.IsTutorialActive();
            return Task.CompletedTask;
        }

        // デフォルト値 etcをセット。必ず設定する
        public PlayerDataSortType GetCurrentSortType(string toSaveKey, PlayerDataSortType defaultSort = PlayerDataSortType.None)
        {
            _savedSortTypeKey = toSaveKey;
            PlayerDataSortType result;
            if (_memoriedSortInfo.TryGetValue(toSaveKey, out result))
            {
                return result;
            }
            // The default is stored only on the first call for a key. A later call with a
            // different default still returns the stored value.
            _memoriedSortInfo.Add(toSaveKey, defaultSort);
            return defaultSort;
        }
        public static string GetSortTypeKey(PlayerDataType dataType)
        {
            // For example, PlayerDataType.Present gives "_Present".
            return "_" + dataType.ToString();
        }

        private PlayerDataSortType CurrentSortType
        {
            get
            {
                if (string.IsNullOrEmpty(_savedSortTypeKey))
                {
                    throw new System.Exception("LayerName for sort is null!");
                }
                // The key was stored by GetCurrentSortType, so the indexer finds it whenever that
                // method was called first.
                return _memoriedSortInfo[_savedSortTypeKey];
            }
        }

        private void SetSortTypeAndExecute(PlayerDataSortType sortType)
        {
            if (string.IsNullOrEmpty(_savedSortTypeKey))
            {
                throw new System.Exception("LayerName for sort is null!");
            }
            // The stored sort is updated before the callback, so the next panel opens with the
            // newly applied sort.
            _memoriedSortInfo[_savedSortTypeKey] = sortType;
            OnApplySort?.Invoke(sortType);
        }

        public void SetFilters(IEnumerable<PlayerDataFilterType> filters)
        {
            // Only stores the filters, whereas SetFiltersAndExcute also invokes OnApplyFilters.
            _currentPlayerDataFilterTypes = filters;
        }
        public void SetFiltersAndExcute(IEnumerable<PlayerDataFilterType> filters)
        {
            _currentPlayerDataFilterTypes = filters;
            OnApplyFilters?.Invoke(_currentPlayerDataFilterTypes);
        }

        public override void OnUndeploy()
        {
            if (_showPanelInvoker != null)
            {
                // Disposes the Subject and drops the reference to it.
                _showPanelInvoker.Dispose();
                _showPanelInvoker = null;
            }
        }

        public void Reset(
            PlayerDataType dataType, IEnumerable<PlayerDataFilterType> filter = null)
        {
            this.dataType = dataType;
            _currentPlayerDataFilterTypes = filter;
            // These data types only sort, so the filter button is hidden. Nothing here shows it
            // again for other types.
            if (InvalidFilterPlayerDataTypeList.Contains(dataType))
            {
                filterButton.gameObject.SetActive(false);
            }
        }

        public void OnClickSortButton()
        {
            if (TutorialInfo.Instance.IsTutorialActive())
            {
                return;
            }

            AudioManager.Instance.PlaySe(SystemSE.Button);
            _showPanelInvoker.OnNext(true);
        }

        public void OnClickFilterButton()
        {
            if (TutorialInfo.Instance.IsTutorialActive())
            {
                return;
            }

            AudioManager.Instance.PlaySe(SystemSE.Button);
            _showPanelInvoker.OnNext(false);
        }

        private async Task ShowPanel(bool isSort)
        {
            // The dialog gets this component's setters as its apply callbacks and the current sort
            // and filters as its starting state; CurrentSortType throws if no sort key has been
            // set.
            var param = new ListFilterDialog.DialogArgs(OnListFilterDialogClose)
            {
                onApplyFilters = SetFiltersAndExcute,
                onApplySort = SetSortTypeAndExecute,
                isSort = isSort,
                dataType = dataType,
                defaultSortType = CurrentSortType,
                defaultFilterTypes = _currentPlayerDataFilterTypes,
            };

            var listFilterDialog = await ListFilterDialog.Initialize(
                param, this);

            listFilterDialog.ShowDialog(param, layout);
        }

        private void OnListFilterDialogClose(
            PlayerDataSortType? lastPlayerDataSortType,
            IEnumerable<PlayerDataFilterType> lastPlayerDataFilterTypes)
        {
            // Only the filters are kept when the dialog closes; the sort type passed in is
            // ignored.
            _currentPlayerDataFilterTypes = lastPlayerDataFilterTypes;
        }

        public void SetDialogCenter()
        {
            layout = new LayoutOption() { UseCenterAnchor = true };
        }
    }
}
