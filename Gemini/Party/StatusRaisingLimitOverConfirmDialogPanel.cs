/*
 * Content panel of the limit-over dialog: it shows the over-limit amount passed to Refresh and
 * offers OK and cancel buttons, both of which hide the parent dialog.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Party {
	public class StatusRaisingLimitOverConfirmDialogPanel : DialogPanelBase<StatusRaisingLimitOverConfirmDialog, StatusRaisingLimitOverConfirmDialog.ShowParameter> {

		[SerializeField]
		private Button okButton; //はい

		[SerializeField]
		private Button cancelButton; //キャンセル

		private StatusRaisingLimitOverConfirmDialog.ShowParameter _parameter;

		[SerializeField]
		private Text limitOverPointText;

		/// <summary>
		/// ダイアログパネルのフレームを利用するかどうか.
		/// 破棄はダイアログ側で実施する前提.
		/// </summary>
		public override bool UseDialogFrame => true;

		public void Refresh(StatusRaisingLimitOverConfirmDialog.ShowParameter param) {
			this._parameter = param;
			// Shows how far the chosen materials go past the cap.
			this.limitOverPointText.text = this._parameter.limitOverPoint.ToString();
		}

		/// <summary>
		/// パネル展開時の処理.
		/// </summary>
		/// <param name="deployer">展開者</param>
		/// <param name="layoutOption">配置オプション</param>
		protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption) {

			this.Title = "ステータスアップアイテム上限";


			this.okButton.OnClick(_ => {
				// OnOk runs before Hide, so the dialog's OnClose follows it. If Refresh was never
				// called, _parameter is null and only the hide happens.
				this._parameter?.OnOk?.Invoke();
				this._parentDialog.Hide();
			});

			this.cancelButton.OnClick(_ => {
				// Cancel only hides; the parent dialog's OnClose still runs.
				this._parentDialog.Hide();
			});

			return Task.CompletedTask;
		}

		/// <summary>
		/// パネル破棄時の処理.
		/// </summary>
		protected override void OnPanelUndeploy() {}
	}
}
