/*
 * Shows one shared sort/filter dialog whose panel is built once and then reused. Initialize
 * deploys the dialog through the prefab cache on the first call and turns on its dimmer.
 * ShowDialog then deploys and initializes the panel if none exists and shows the dialog, and
 * OnDialogShow passes the arguments on to the panel. When hidden, the dialog returns the panel's
 * current sort and filters through the caller's OnClose callback and deactivates itself.
 * Undeploying clears the static panel reference, so the next ShowDialog builds a new panel.
 */
using UnityEngine;

namespace Gemini
{
	public class ListFilterDialog : DialogComponentBase<ListFilterDialog.DialogArgs>
	{
		public class DialogArgs
        {
			/// <summary>
			/// OnClose is get-only, so the close callback is fixed at construction, while the other
			/// fields are filled by an object initializer.
			/// </summary>
			public DialogArgs(System.Action<PlayerDataSortType?, System.Collections.Generic.IEnumerable<PlayerDataFilterType>> onClose)
			{
				this.OnClose = onClose;
			}

			public System.Action<System.Collections.Generic.List<PlayerDataFilterType>> onApplyFilters;
			public System.Action<PlayerDataSortType> onApplySort;
			public bool isSort;
			public PlayerDataType dataType;
			public PlayerDataSortType defaultSortType;
			public System.Collections.Generic.IEnumerable<PlayerDataFilterType> defaultFilterTypes;
			public System.Action<PlayerDataSortType?, System.Collections.Generic.IEnumerable<PlayerDataFilterType>> OnClose { get; }
		};

		#region definition

		[SerializeField]
		private ListFilterDialogPanel dialogPanelPrefab = null;

		#endregion

		#region property
		internal MonoBehaviour Parent => Deployer as MonoBehaviour;
		#endregion

		#region field
		private static ListFilterDialogPanel _dialogPanel;
		private static ListFilterDialog _dialogInstance;
		private DialogArgs _args = null;
		#endregion

		#region Lifecycle

		public static async System.Threading.Tasks.Task<ListFilterDialog> Initialize(DialogArgs args, IDeployerComponent deployer)
		{
			// Later calls return the cached instance without using args or deployer.
			if (_dialogInstance == null)
			{
				_dialogInstance = await SingletonMonoBehaviour<Resource.Cache.DialogPrefabCache>.Instance.DeployListFilterDialog(deployer);
				_dialogInstance.Dimmer.Enabled = true;
			}

			return _dialogInstance;
		}

		public async void ShowDialog(DialogArgs args, LayoutOption layout = null)
		{
			if (_dialogPanel == null)
			{
				if (layout == null)
				{
					// The default layout applies only when the panel is first built; once a panel
					// exists, the layout argument is ignored.
					layout = new LayoutOption() { MarginTop = 100, MarginLeft = 34 };
				}

				_dialogPanel = await dialogPanelPrefab.Deploy<ListFilterDialogPanel>(dialogPanelPrefab, this, layout);
				_dialogPanel.Initialize(args);
			}

			_dialogInstance.Show(args);
		}

		protected override void OnDialogShow(DialogArgs args)
		{
			_args = args;
			_dialogPanel.Show(args);
		}

		protected override void OnDialogHide()
		{
			_args.OnClose?.Invoke(_dialogPanel.SortType, _dialogPanel.FilterTypes);
			gameObject.SetActive(false);
		}

		protected override System.Threading.Tasks.Task OnDialogDeploy()
		{
			return System.Threading.Tasks.Task.CompletedTask;
		}

		protected override void OnDialogUndeploy()
		{
			_dialogPanel = null;
		}

		#endregion
	}
}
