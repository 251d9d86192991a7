/*
 * Drives the sort and filter buttons of a list screen and remembers the chosen sort under a string
 * key. Outside a tutorial, a click plays a sound and pushes a flag into a UniRx subject. Its
 * subscriber opens the shared ListFilterDialog with the current sort and filters, using
 * SetSortTypeAndExecute and SetFiltersAndExcute as apply callbacks. Sorts live in a static
 * dictionary, so they outlast the component, while filters belong to this instance and Reset
 * clears them. GetCurrentSortType must run before a panel opens, because CurrentSortType throws
 * without a key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
	/// <summary>
	/// ガチャ画面では、ソート・フィルタボタンの見た目を変更
	/// </summary>
	public class ListFilterForGachaComponent : DeployableComponentBase
    {
        #region definition
        [SerializeField]
        private Button sortButton;
        [SerializeField]
        private Button filterButton;
        [SerializeField]
        private Text graySortButtonText;
        #endregion

        private PlayerDataType dataType;
        private IFilterableList _list = null;

        private IEnumerable<PlayerDataFilterType> _currentPlayerDataFilterTypes;
        public IEnumerable<PlayerDataFilterType> CurrentPlayerDataFilterTypes => _currentPlayerDataFilterTypes;

        /// <summary>
        /// 現在のソートを記憶するレイヤーごとのキー
        /// </summary>
        private string _savedSortTypeKey;
        /// <summary>
        /// Static, so every instance using the same key sees the same remembered sort.
        /// </summary>
        private static Dictionary<string, PlayerDataSortType> _memoriedSortInfo = new Dictionary<string, PlayerDataSortType>();

        public System.Action<PlayerDataSortType> OnApplySort;
        public System.Action<IEnumerable<PlayerDataFilterType>> OnApplyFilters;

		private readonly PlayerDataType[] InvalidFilterPlayerDataTypeList = {
			PlayerDataType.Present,
			PlayerDataType.FishingNote,
			PlayerDataType.Friend,
			PlayerDataType.RaidQuest
		};

		private Subject<bool> _showPanelInvoker = new Subject<bool>();

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Clicks reach ShowPanel only through this subscription, which lasts until OnUndeploy
            // disposes the subject.
            _showPanelInvoker.Subscribe(async (isSort) => { await ShowPanel(isSort); });

            // チュートリアル中は一切のUIを操作できないため、ソート・フィルタボタンを非有効化にしておく
            sortButton.interactable = !TutorialInfo.Instance.IsTutorialActive();
            // Set only at deploy time; the click handlers check the tutorial state again on each
            // click.
            filterButton.interactable = !TutorialInfo.Instance.IsTutorialActive();

            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// 保存してあるSortTypeを返します
        /// なければ初期設定に上書きされます
        /// </summary>
        public PlayerDataSortType GetCurrentSortType(string toSaveKey, PlayerDataSortType defaultSort = PlayerDataSortType.RarityDesc)
        {
            // The key is kept even when an entry already exists, so later sort reads and writes
            // use it. Example: the first call with key K stores and returns RarityDesc; after the
            // user picks another sort, a later call returns that sort.
            _savedSortTypeKey = toSaveKey;
            PlayerDataSortType playerDataSortType;
            if(_memoriedSortInfo.TryGetValue(toSaveKey, out playerDataSortType))
            {
                return playerDataSortType;
            }
            _memoriedSortInfo.Add(toSaveKey, defaultSort);
            return defaultSort;
        }

        private PlayerDataSortType CurrentSortType
        {
            get
            {
                if(string.IsNullOrEmpty(_savedSortTypeKey))
                {
                    throw new System.Exception("LayerName for sort is null!");
                }
                // The entry always exists here, because GetCurrentSortType is the only code that
                // sets the key, and it also adds the entry.
                return _memoriedSortInfo[_savedSortTypeKey];
            }
        }

        /// <summary>
        /// ソートして、現在値として保存します
        /// </summary>
        private void SetSortTypeAndExecute(PlayerDataSortType sortType)
        {
            if (string.IsNullOrEmpty(_savedSortTypeKey))
            {
                throw new System.Exception("LayerName for sort is null!");
            }
            // Stored before OnApplySort is invoked, so a reopened dialog starts from this sort.
            _memoriedSortInfo[_savedSortTypeKey] = sortType;
            OnApplySort?.Invoke(sortType);
        }

        /// <summary>
        /// フィルタ条件を（そのレイヤーのみ有効となる一時的な）保持
        /// </summary>
        public void SetFilters(IEnumerable<PlayerDataFilterType> filters)
        {
            // Keeps the enumerable as given without raising OnApplyFilters.
            _currentPlayerDataFilterTypes = filters;
        }

        /// <summary>
        /// フィルタ条件として保持
        /// </summary>
        public void SetFiltersAndExcute(IEnumerable<PlayerDataFilterType> filters)
        {
            _currentPlayerDataFilterTypes = filters;
            OnApplyFilters?.Invoke(_currentPlayerDataFilterTypes);
        }

        public override void OnUndeploy()
        {
            if(_showPanelInvoker != null)
            {
                _showPanelInvoker.Dispose();
                _showPanelInvoker = null;
            }
        }

        public void Reset(PlayerDataType dataType)
        {
            this.dataType = dataType;
            // Null means the next dialog opens with no default filters.
            _currentPlayerDataFilterTypes = null;
            
            // This branch only hides the button; nothing here shows it again for other data types.
            if (InvalidFilterPlayerDataTypeList.Contains(dataType))
            {
                // 特殊なデータリストの場合は非表示
                filterButton.gameObject.SetActive(false);
            }
        }

        public void OnClickSortButton()
        {
            // チュートリアル中は何もしない
            if (TutorialInfo.Instance.IsTutorialActive())
            {
                return;
            }

            SingletonMonoBehaviour<Resource.Sound.AudioManager>.Instance.PlaySe(SystemSE.Button, 1.0f);
            // True selects the sort panel; the filter handler below passes false.
            _showPanelInvoker.OnNext(true);
        }
        public void OnClickFilterButton()
        {
            // チュートリアル中は何もしない
            if (TutorialInfo.Instance.IsTutorialActive())
            {
                return;
            }

            SingletonMonoBehaviour<Resource.Sound.AudioManager>.Instance.PlaySe(SystemSE.Button, 1.0f);
            _showPanelInvoker.OnNext(false);
        }

        #region private method

        private async System.Threading.Tasks.Task ShowPanel(bool isSort)
        {
            // Reading CurrentSortType here throws if GetCurrentSortType has not been called on
            // this component.
            ListFilterDialog.DialogArgs param = new ListFilterDialog.DialogArgs(OnListFilterDialogClose)
            {
                onApplyFilters = SetFiltersAndExcute,
                onApplySort = SetSortTypeAndExecute,
                isSort = isSort,
                dataType = dataType,
                defaultSortType = CurrentSortType,
                defaultFilterTypes = _currentPlayerDataFilterTypes,
            };

            var listFilterDialog = await ListFilterDialog.Initialize(param, this);
            listFilterDialog.ShowDialog(param);
        }

        private void OnListFilterDialogClose(PlayerDataSortType? lastPlayerDataSortType, IEnumerable<PlayerDataFilterType> lastPlayerDataFilterTypes)
        {
            // Only filters are taken back on close; each sort change was already stored by
            // SetSortTypeAndExecute as it happened.
            _currentPlayerDataFilterTypes = lastPlayerDataFilterTypes;
        }

        /// <summary>
        /// 初期選択が許可されないボタンの場合、ソートボタンをグレーアウトします。
        /// </summary>
        public void SetInactiveSortButton()
        {
            sortButton.interactable = false;
            graySortButtonText.gameObject.SetActive(true);
        }

        #endregion
    }
}
