/*
 * Builds the sort and filter button lists for the filter dialog and tracks the chosen sort type
 * and the set of selected filter types. Initialize copies the defaults, creates one text button
 * for each value of each enum, raises an Any change and hides both panels. Show then reveals one
 * panel, hides the buttons the data type does not support, recolours the selections and registers
 * a callback that forwards changes to the caller. Each click updates state, recolours and raises
 * _onValueChanged as a Sort or Filter change, which feeds both the UniRx subject and the caller's
 * apply callbacks. Undeploy disposes the subject and detaches the registered callbacks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Gemini
{
	public class ListFilterDialogPanel : DialogPanelBase<ListFilterDialog, ListFilterDialog.DialogArgs>
	{
		#region definition
		private enum ValueChangeType
        {
			Any,
			Sort,
			Filter,
		}

		private class SortButton
        {
			public PlayerDataSortType sortType;
			public Text text = null;
        }

		private class FilterButton
		{
			public PlayerDataFilterType filterType;
			public Text text = null;
		}

		/// <summary>
		/// A set, so duplicate defaults collapse and toggling the same type twice returns it to its
		/// starting state.
		/// </summary>
		private HashSet<PlayerDataFilterType> filterTypes = new HashSet<PlayerDataFilterType>();
		private List<SortButton> sortButtons = new List<SortButton>();
		private List<FilterButton> filterButtons = new List<FilterButton>();
		private readonly Color selectedColor = Color.red;
		private readonly Color unselectedColor = Color.white;
		/// <summary>
		/// Holds every callback added through OnValueChanged, so that OnPanelUndeploy can remove
		/// each one from _onValueChanged.
		/// </summary>
		private List<System.Action<ValueChangeType>> _onValueChangedEvents = new List<System.Action<ValueChangeType>>();
		
		private readonly List<PlayerDataType> InvalidFilterPlayerDataTypeList = new List<PlayerDataType>()
		{
			PlayerDataType.Present,
			PlayerDataType.FishingNote,
			PlayerDataType.Friend,
		};

		#endregion

		#region definition in Unity
		[SerializeField]
		private CanvasGroup sortPanel = null;
		[SerializeField]
		private CanvasGroup filterPanel = null;

		[SerializeField]
		private Button panelButtonPrefab = null;
		#endregion

		#region field
		private PlayerDataType dataType;
		private PlayerDataSortType sortType;

		public UniRx.Subject<ListFilterDialogPanel> onValueChangedAsObservable = new UniRx.Subject<ListFilterDialogPanel>();
		#endregion

		#region property
		public PlayerDataSortType SortType => sortType;
		public System.Collections.Generic.IEnumerable<PlayerDataFilterType> FilterTypes => filterTypes;
		public System.IObservable<ListFilterDialogPanel> OnValueChangedAsObservable => onValueChangedAsObservable;
		private event System.Action<ValueChangeType> _onValueChanged;
		public override bool UseDialogFrame => false;
		#endregion

		public void Initialize(ListFilterDialog.DialogArgs args)
		{
			sortType = args.defaultSortType;
			// With null defaults, the existing set, empty on a new panel, is kept.
			if(args.defaultFilterTypes != null)
            {
				filterTypes = new HashSet<PlayerDataFilterType>(args.defaultFilterTypes);
			}
			
			// Registered first, so _onValueChanged is non-null when the initial Any change is
			// raised below.
			OnValueChanged((_) =>
			{
				onValueChangedAsObservable.OnNext(this);
			});

			InitSortPanel(System.Enum.GetValues(typeof(PlayerDataSortType)).Cast<PlayerDataSortType>());
			InitFilterPanel(System.Enum.GetValues(typeof(PlayerDataFilterType)).Cast<PlayerDataFilterType>());

			// Only the observer callback is attached at this point, so this Any reaches the UniRx
			// subject but not the caller's apply callbacks, which LinkToList adds later from Show.
			_onValueChanged(ValueChangeType.Any);

			sortPanel.gameObject.SetActive(false);
			filterPanel.gameObject.SetActive(false);
		}

		public void Show(ListFilterDialog.DialogArgs args)
		{
			// 最初はどちらも非表示で開始
			sortPanel.gameObject.SetActive(false);
			filterPanel.gameObject.SetActive(false);

			if(args.isSort)
            {
				sortPanel.gameObject.SetActive(true);
			}
			else
            {
				filterPanel.gameObject.SetActive(true);
			}

			// 無効なデータタイプのときには対象外ソートは非表示
			sortButtons.ForEach((sb) => sb.text.gameObject.SetActive(PlayerDataSorter.IsAvailable(args.dataType, sb.sortType)));
			// 無効なデータタイプときには対象外フィルターは非表示
			filterButtons.ForEach((fb) => fb.text.gameObject.SetActive(PlayerDataFilter.IsAvailable(args.dataType, fb.filterType)));

			UpdateSortButtonColor();
			UpdateFilterButtonColor();

			// 外部の対話フィルター対象にイベント登録
			LinkToList(args);
		}

		public void LinkToList(ListFilterDialog.DialogArgs args)
		{
			// Handlers are added, not replaced; handlers from earlier calls stay attached until
			// OnPanelUndeploy.
			OnValueChanged(async (valueChangeType) =>
			{
				switch (valueChangeType)
				{
					case ValueChangeType.Any:
						// Any pushes both filters and sort; ToList hands the caller a separate
						// list rather than the live set.
						args.onApplyFilters(filterTypes.ToList());
						args.onApplySort(sortType);
						break;
					case ValueChangeType.Sort:
						args.onApplySort(sortType);
						break;
					case ValueChangeType.Filter:
						args.onApplyFilters(filterTypes.ToList());
						break;
				}
			});
		}

		private void OnValueChanged(System.Action<ValueChangeType> callback)
		{
			_onValueChanged += callback;
			_onValueChangedEvents.Add(callback);
		}

		private void InitSortPanel(IEnumerable<PlayerDataSortType> sortTypes)
        {
			foreach(var sortType in sortTypes)
            {
				var button = Instantiate(panelButtonPrefab, sortPanel.transform);
				// The foreach variable is captured fresh on each iteration, so each button sets
				// its own sort type.
				button.onClick.AddListener(() => { SetSortType(sortType); });

				SortButton buttonInfo = new SortButton();
				buttonInfo.sortType = sortType;
				// The prefab root must carry a Text component; its colour is what marks a button
				// as selected.
				buttonInfo.text = button.GetComponent<Text>();
				buttonInfo.text.text = PlayerDataSorter.GetName(sortType);

				sortButtons.Add(buttonInfo);
			}
		}

		/// <summary>
		/// Runs even when the type is unchanged, so every click raises a Sort change.
		/// </summary>
		public void SetSortType(PlayerDataSortType sortType)
        {
			this.sortType = sortType;
			UpdateSortButtonColor();
			_onValueChanged(ValueChangeType.Sort);
		}

		public void UpdateSortButtonColor()
        {
			foreach(var sortButton in sortButtons)
            {
				// Exactly one button turns red when sortType matches one of the enum values; all
				// other buttons stay white.
				if(sortButton.sortType == this.sortType)
                {
					sortButton.text.color = selectedColor;
                }
				else
                {
					sortButton.text.color = unselectedColor;
				}
            }
        }

		private void InitFilterPanel(IEnumerable<PlayerDataFilterType> filterTypes)
		{
			foreach (var filterType in filterTypes)
			{
				var button = Instantiate(panelButtonPrefab, filterPanel.transform);
				button.onClick.AddListener(() => { ToggleFilterType(filterType); });

				FilterButton buttonInfo = new FilterButton();
				buttonInfo.filterType = filterType;
				buttonInfo.text = button.GetComponent<Text>();
				buttonInfo.text.text = PlayerDataFilter.GetName(filterType);

				filterButtons.Add(buttonInfo);
			}
		}

		/// <summary>
		/// Example: with {A} selected, clicking A gives {} and clicking B gives {A, B}; each click
		/// raises a Filter change.
		/// </summary>
		public void ToggleFilterType(PlayerDataFilterType filterType)
        {
			if(filterTypes.Contains(filterType))
            {
				filterTypes.Remove(filterType);
			}
            else
			{
				filterTypes.Add(filterType);
			}

			UpdateFilterButtonColor();
			_onValueChanged(ValueChangeType.Filter);
		}

		public void UpdateFilterButtonColor()
		{
			foreach (var filterButton in filterButtons)
			{
				if (filterTypes.Contains(filterButton.filterType))
				{
					filterButton.text.color = selectedColor;
				}
				else
				{
					filterButton.text.color = unselectedColor;
				}
			}
		}

		protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
		{
			return System.Threading.Tasks.Task.CompletedTask;
		}

		protected override void OnPanelUndeploy()
		{
			// Disposes the subject, then detaches each tracked callback so that the event no
			// longer references them.
			onValueChangedAsObservable.Dispose();

			foreach (var callback in _onValueChangedEvents)
			{
				_onValueChanged -= callback;
			}
			_onValueChangedEvents.Clear();
		}
	};
}
