/*
 * Confirmation panel whose ok and cancel buttons call the delegates stored by Initialize. The
 * fields start null and the click handlers use null-conditional invokes, so the buttons do nothing
 * until Initialize has run.
 */
using System.Threading.Tasks;

namespace Gemini.Party
{
    public class PartySellConfirmationDialogPanel : DialogPanelBase<PartySellConfirmationDialog, PartySellConfirmationDialog.ShowParameter>
    {
        private const string SelectTitle = "売却確認";
        
        public override bool UseDialogFrame
        {
            get { return true; }
        }

        public void Initialize(System.Action ok, System.Action cancel, bool hasEventUnit)
        {
            // Ok always hides the parent dialog first. When the sale includes an event unit, it
            // then shows a second confirmation and passes the caller's ok and cancel through, so
            // the sale goes ahead only if that question is also accepted.
            this.ok = () =>
            {
                this._parentDialog.Hide();
                
                if (hasEventUnit)
                {
                    this.SceneModel.View.ShowConfirmDialog(
                        SelectTitle,
                        "イベントユニットを売却しても\nレアコインは入手できませんが\n本当に売却しますか？",
                        ok,
                        cancel
                    );
                }
                else
                {
                    ok();
                }
            };
            this.cancel = cancel;
        }

        [UnityEngine.SerializeField]
        UnityEngine.UI.Button cancelButton;

        [UnityEngine.SerializeField]
        UnityEngine.UI.Button okButton;

        System.Action ok;
        System.Action cancel;

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Title = SelectTitle;
            // The handlers read the fields at click time, so a later Initialize takes effect
            // without rebinding the buttons.
            this.okButton.OnClick(_ => this.ok?.Invoke(), 0.5f);
            this.cancelButton.OnClick(_ => this.cancel?.Invoke(), 0.5f);

            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
        }
    }
}
