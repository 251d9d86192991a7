/*
 * Dungeon retreat dialog shared through a static instance. ShowDialog deploys it from the quest
 * prefab cache when none exists, disables the dimmer and shows it with the given arguments. Deploy
 * creates the panel once, with a height of 420; show passes the arguments to the panel's
 * Initialize. Hiding deactivates the GameObject. Undeploy clears the static field, so the next
 * ShowDialog deploys a new instance.
 */
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using static GeServerAgent.ServerProvider.Model;
using GeServerAgent.Utility;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.ViewModel.Quest;

namespace Gemini {

	/// <summary>
	/// ダンジョンの撤退ダイアログ
	/// </summary>
	public class DungeonPullBackDialog : DialogComponentBase<DungeonPullBackDialog.DialogArgs> {
		/// <summary>
		/// Title becomes the panel heading, RightFuncion runs when the confirm button is pressed,
		/// and Interactable, which defaults to true, sets whether that button can be pressed.
		/// </summary>
		public class DialogArgs {
			public string Title;
			public bool ParentActive;
			public System.Func<Task> RightFuncion;
			public float MessageOffset;
			public bool Interactable = true;
		}

		[SerializeField]
		DungeonPullBackDialogPanel dialogPanelPrefab;

		private DungeonPullBackDialogPanel _dialogPanel;

		internal MonoBehaviour Parent => (MonoBehaviour)this.Deployer;

		static DungeonPullBackDialog _dialogInstance;

		public static async Task ShowDialog(DialogArgs args, IDeployerComponent deployer) {
			if(_dialogInstance == null)
				_dialogInstance = await SingletonMonoBehaviour<QuestComponentPrefabCache>.Instance.DeployDungeonPullBackDialog(deployer);
			_dialogInstance.Dimmer.Enabled = false;
			_dialogInstance.Show(args);
		}

		/// <summary>
		/// ダイアログ表示時に実行される処理。
		/// 呼び出し側で<see cref="DialogComponentBase&lt;TParam&gt;.ShowDialog"/>が実行された際に実行されます。
		/// </summary>
		/// <param name="param">表示時の引数オブジェクト。</param>
		protected override void OnDialogShow(DialogArgs param) {
			this._dialogPanel.Initialize(param);
		}
		
		/// <summary>
		/// ダイアログ非表示時に実行される処理。
		/// 呼び出し側で<see cref="DialogComponentBase&lt;TParam&gt;.HideDialog"/>が実行された際に実行されます。
		/// </summary>
		protected override void OnDialogHide() {
			this.gameObject.SetActive(false);
		}

		/// <summary>
		/// ダイアログ接続時に実行される処理。
		/// 呼び出し側で<see cref="DialogComponentBase&lt;TParam&gt;.DeployDialog"/>が実行された際に実行されます。
		/// </summary>
		protected override async Task OnDialogDeploy() {
			// The null check keeps a repeated deploy from creating a second panel.
			if(this._dialogPanel == null) {
				this._dialogPanel = await this.dialogPanelPrefab.Deploy<DungeonPullBackDialogPanel>(this.dialogPanelPrefab, this, new LayoutOption() { Height = 420 });
			}
		}

		/// <summary>
		/// ダイアログ切断時に実行される処理。
		/// 呼び出し側で<see cref="DialogComponentBase&lt;TParam&gt;.UndigneDialog"/>が実行された際に実行されます。
		/// </summary>
		protected override void OnDialogUndeploy() {
			_dialogInstance = null;
		}
	}
}
