/*
 * Panel of the retreat dialog. On deploy it fills in the current and next floor numbers from the
 * dungeon model and wires both buttons. Initialize then applies each show's title and button
 * state.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using static GeServerAgent.ServerProvider.Model;

namespace Gemini {
	/// <summary>
	/// ダンジョンの撤退ダイアログパネル
	/// </summary>
	public class DungeonPullBackDialogPanel : DialogPanelBase<DungeonPullBackDialog, DungeonPullBackDialog.DialogArgs> {

		[SerializeField]
		private Text currentFloor;

		[SerializeField]
		private Text nextFloor;

		[SerializeField]
		private Button rightButton;

		private string title = "撤退";
		public override bool UseDialogFrame => true;

		[SerializeField]
		private Button cancelButton;

		private DungeonPullBackDialog Parent => (DungeonPullBackDialog)this._parentDialog;

		protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption) {
			// Shows empty text when there is no current stage.
			this.currentFloor.text = GeServerAgent.ServerProvider.Model.Dungeon.GetCurrentDungeonStage()?.FloorNumber.ToString() ?? "";

			var nextStage = GeServerAgent.ServerProvider.Model.Dungeon.GetSameSectionNextStage();
			// Shows "なし" when the section has no next stage.
			this.nextFloor.text = nextStage == null ? "なし" : nextStage?.FloorNumber.ToString() ?? "";
			// Param is read when the button is clicked, not when it is wired, so the click uses
			// the arguments from the latest Initialize; Param must be set before the first click.
			this.rightButton.OnClick(async button => await this.Param.RightFuncion());
			// Cancel only hides the dialog and invokes no callback.
			this.cancelButton.OnClick(button => this.Parent.Hide());
			return Task.CompletedTask;
		}

		protected override void OnPanelUndeploy() {
		}

		public void Initialize(DungeonPullBackDialog.DialogArgs param) {
			this.Param = param;
			this.Title = param.Title;
			this.rightButton.interactable = this.Param.Interactable;
		}

		public DungeonPullBackDialog.DialogArgs Param { get; set; }
	}
}
