/*
 * Confirmation dialog for going over a status-raising limit. OnDialogShow stores the caller's
 * parameter, and Refresh hands it to the panel that OnDialogDeploy creates once. Hiding the dialog
 * for any reason calls the caller's OnClose.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini.Party {
	public class StatusRaisingLimitOverConfirmDialog : DialogComponentBase<StatusRaisingLimitOverConfirmDialog.ShowParameter> {

		public class ShowParameter {

			public Action OnOk { get; }
			public Action OnClose { get; }
			public int limitOverPoint { get; }

			public ShowParameter(Action onOk, Action onClose, int limitOverPoint) {
				this.OnOk = onOk;
				this.OnClose = onClose;
				this.limitOverPoint = limitOverPoint;
			}
		}

		[SerializeField]
		private StatusRaisingLimitOverConfirmDialogPanel panelPrefab;
		private StatusRaisingLimitOverConfirmDialogPanel _panel;

		private ShowParameter _parameter;

		public void Refresh() {
			// Both OnDialogDeploy and OnDialogShow must have run first, because this uses _panel
			// and _parameter.
			this._panel.Refresh(this._parameter);
		}


		/// <summary>
		/// ダイアログ展開時に実行されます.
		/// </summary>
		/// <param name="parameter">Show()で指定した引数</param>
		protected override void OnDialogShow(ShowParameter parameter) {
			this._parameter = parameter;
		}

		/// <summary>
		/// ダイアログ非表示時に実行されます.
		/// </summary>
		protected override void OnDialogHide() {
			// This runs after OK as well as after cancel, because both buttons hide the dialog.
			this._parameter?.OnClose?.Invoke();
		}

		/// <summary>
		/// ダイアログ展開時に実行されます.
		/// </summary>
		protected override async Task OnDialogDeploy() {
			if (_panel == null) {
				// The panel is deployed only the first time; later deploys reuse it.
				_panel = await panelPrefab.Deploy<StatusRaisingLimitOverConfirmDialogPanel>(panelPrefab, this, layoutOption: new LayoutOption());
			}
		}

		/// <summary>
		/// ダイアログ破棄時に実行されます.
		/// </summary>
		protected override void OnDialogUndeploy() {}
	}
}
