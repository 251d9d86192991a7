namespace Gemini
{
    using System;
    using System.Threading.Tasks;
    using GeServerAgent;
    using UniRx;
    using UnityEngine;
    using UnityEngine.UI;

    public class PictureBookCommandPanel : DeployableComponentBase
	{
		/// <summary>
		/// OK Button
		/// </summary>
		[SerializeField]
		private Button okButton;

		/// <summary>
		/// OKボタン押下時処理
		/// </summary>
		public System.Action OnOkButtonClick { get; set; }

		/// <summary>
		/// Called when the component is deployed.
		/// </summary>
		/// <param name="deployer">Component that deploys this component.</param>
		/// <param name="layoutOption">The layout option applied to this component.</param>
		/// <returns>Task.</returns>
		public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
		{
			// OKボタン押し
			this.okButton.OnClick(button =>
			{
				// The callback runs before the button state changes, so it still sees the earlier
				// state.
				this.OnOkButtonClick?.Invoke();
                this.ButtonSetState(false);
			});

			return Task.CompletedTask;
		}

        public void ButtonSetState(bool state)
        {
        }

        private bool _state = true;

		/// <summary>
		/// Called when the component is undeployed.
		/// </summary>
		public override void OnUndeploy()
		{
		}
	}
}
