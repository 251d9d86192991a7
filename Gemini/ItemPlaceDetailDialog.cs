/*
 * Shows location details for one item. The panel is created lazily on the first show rather than
 * on deploy. Each show then passes the item and the button flag to the panel's SetItem. Failures
 * in either step go to the shared ExceptionHandler, because the async void show method cannot
 * return them.
 */
using System;
using GeServerAgent;
using GeServerAgent.Model.Entity.ViewModel.Item;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
	public class ItemPlaceDetailDialog : DialogComponentBase<ItemPlaceDetailDialog.ShowParameter>
	{
		public class ShowParameter
		{
			internal IItemEntity Item;
			/// <summary>
			/// Defaults to true, so the panel's buttons are enabled unless the caller turns them
			/// off.
			/// </summary>
			internal bool ButtonEnabled = true;
		}

		[SerializeField]
		private ItemPlaceDetailDialogPanel listPanelPrefab;

		private ItemPlaceDetailDialogPanel _listPanel;

		/// <summary>
		/// ダイアログ表示時に実行される処理。
		/// 呼び出し側で<see cref="DialogComponentBase&lt;TParam&gt;.ShowDialog"/>が実行された際に実行されます。
		/// </summary>
		/// <param name="param">表示時の引数オブジェクト。</param>
		protected override async void OnDialogShow(ShowParameter param) {
			// Because this method is async void, Show returns before the panel is created and
			// filled.
			try {
				// The panel is created only when missing, so later shows reuse it and only refresh
				// the item.
				if(this._listPanel == null) {
					this._listPanel = await this.listPanelPrefab.Deploy<ItemPlaceDetailDialogPanel>(this.listPanelPrefab, this, new LayoutOption());
				}
				await this._listPanel.SetItem(param.Item, param.ButtonEnabled);
			}catch(Exception e) {
				SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
			}
		}

		/// <summary>
		/// ダイアログ非表示時に実行される処理。
		/// 呼び出し側で<see cref="DialogComponentBase&lt;TParam&gt;.HideDialog"/>が実行された際に実行されます。
		/// </summary>
		protected override void OnDialogHide() {  }

		/// <summary>
		/// ダイアログ接続時に実行される処理。
		/// 呼び出し側で<see cref="DialogComponentBase&lt;TParam&gt;.DeployDialog"/>が実行された際に実行されます。
		/// </summary>
		protected override Task OnDialogDeploy() {
			return Task.CompletedTask;
		}

		/// <summary>
		/// ダイアログ切断時に実行される処理。
		/// 呼び出し側で<see cref="DialogComponentBase&lt;TParam&gt;.UndigneDialog"/>が実行された際に実行されます。
		/// </summary>
		protected override void OnDialogUndeploy() {
		}
	}
}
