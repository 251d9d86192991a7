/*
 * Shows bulk-download progress through one instance kept in a static field. ShowDialog deploys it
 * from the prefab cache on first use, then shows it with new arguments. It returns the instance so
 * callers can reach dialogPanel. Deploy creates the panel once and disables the dimmer; show
 * passes the arguments to the panel's Initialize. Undeploy clears dialogPanel but not the static
 * field, so a later ShowDialog reuses the same dialog object.
 */
using System;
using GeServerAgent;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace Gemini {
	public class BatchDownloadDialog : DialogComponentBase<BatchDownloadDialog.DialogArgs> {
		public class DialogArgs {
			public Action OnComplete { get; private set; }
			public DialogArgs(Action onComplete) {
				this.OnComplete = onComplete;
			}
		}
		[SerializeField]
		private BatchDownloadDialogPanel dialogPanelPrefab;

		/// <summary>
		/// Public so callers can push progress into the panel directly, as the confirmation panel
		/// does with each download status.
		/// </summary>
		public BatchDownloadDialogPanel dialogPanel;

		internal MonoBehaviour Parent => (MonoBehaviour)this.Deployer;

		static BatchDownloadDialog _dialogInstance;
		public static async Task<BatchDownloadDialog> ShowDialog(BatchDownloadDialog.DialogArgs args, IDeployerComponent deployer) {
			if(_dialogInstance == null)
				_dialogInstance = await SingletonMonoBehaviour<Resource.Cache.DialogPrefabCache>.Instance.DeployBatchDownloadDialog(deployer);
			// The dimmer is turned off on every show, not only on first deploy, so a reused
			// instance stays undimmed.
			_dialogInstance.Dimmer.Enabled = false;
			_dialogInstance.Show(args);
			return _dialogInstance;
		}

		/// <summary>
		/// ダイアログ表示時に実行される処理。
		/// 呼び出し側で<see cref="DialogComponentBase&lt;TParam&gt;.ShowDialog"/>が実行された際に実行されます。
		/// </summary>
		/// <param name="param">表示時の引数オブジェクト。</param>
		protected override void OnDialogShow(BatchDownloadDialog.DialogArgs param) {
			this.dialogPanel.Initialize(param);
		}

		/// <summary>
		/// ダイアログ非表示時に実行される処理。
		/// 呼び出し側で<see cref="DialogComponentBase&lt;TParam&gt;.HideDialog"/>が実行された際に実行されます。
		/// </summary>
		protected override void OnDialogHide() {
		}

		/// <summary>
		/// ダイアログ接続時に実行される処理。
		/// 呼び出し側で<see cref="DialogComponentBase&lt;TParam&gt;.DeployDialog"/>が実行された際に実行されます。
		/// </summary>
		protected override async Task OnDialogDeploy() {
			if(this.dialogPanel == null) {
				this.dialogPanel = await this.dialogPanelPrefab.Deploy<BatchDownloadDialogPanel>(this.dialogPanelPrefab, this, new LayoutOption());
			}
			this.Dimmer.Enabled = false;
		}

		/// <summary>
		/// ダイアログ切断時に実行される処理。
		/// 呼び出し側で<see cref="DialogComponentBase&lt;TParam&gt;.UndigneDialog"/>が実行された際に実行されます。
		/// </summary>
		protected override void OnDialogUndeploy() {
			this.dialogPanel = null;
		}
	}
}
