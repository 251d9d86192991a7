namespace Gemini
{
	using System;
	using System.Threading.Tasks;
	using GeServerAgent.Model.Entity.ViewModel.Squad;
	using GeServerAgent.Model.Service;
	using UniRx;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// 部隊解散ダイアログ
	/// </summary>
	public class DissolutionDialog : DialogComponentBase<DissolutionDialog.ShowParameter>
	{
		/// <summary>
		/// ShowParameter
		/// </summary>
		public class ShowParameter
		{
			public System.Action OnConfirm { get; set; }
			public bool IsGuestSquad { get; set; }

			public ShowParameter(Action onConfirm, bool isGuestSquad = false)
			{
				this.OnConfirm = onConfirm;
				this.IsGuestSquad = isGuestSquad;
			}
		}

		/// <summary>
		/// Dissolution prefab
		/// </summary>
		[SerializeField]
		private DissolutionDialogPanel dissolutionDialogPanelPrefab;

		/// <summary>
		/// DissolutionDialogPanel
		/// </summary>
		private DissolutionDialogPanel _dissolutionDialogPanel;

		/// <summary>
		/// Called when the dialog should start being shown.
		/// </summary>
		/// <param name="param">A dialog-specific parameter that describe, for example, the displayed information.</param>
		protected override void OnDialogShow(DissolutionDialog.ShowParameter param)
		{
			// Confirming runs the caller's callback and then hides the dialog. Cancelling only
			// hides it.
			this._dissolutionDialogPanel.Show(() => { 
				param.OnConfirm();

				this.Hide();
			}, this.Hide, param.IsGuestSquad);
		}

		/// <summary>
		/// Called when the dialog is deployed.
		/// </summary>
		/// <returns>Task.</returns>
		protected override async Task OnDialogDeploy()
		{
			// The panel is created once at deploy time and reused on every Show.
			this._dissolutionDialogPanel = await this.dissolutionDialogPanelPrefab.Deploy<DissolutionDialogPanel>(this.dissolutionDialogPanelPrefab, this);
		}

		/// <summary>
		/// Called when the dialog is undeployed.
		/// </summary>
		protected override void OnDialogUndeploy()
		{
		}

		/// <summary>
		/// Called when the dialog is hidden.
		/// </summary>
		protected override void OnDialogHide()
		{
		}
	}
}
