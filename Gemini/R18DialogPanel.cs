/*
 * Panel behind R18Dialog. It keeps the last ShowParameter passed to Refresh and wires the OK and
 * cancel buttons to call the matching callback and then hide the parent dialog.
 */
using System.Threading.Tasks;
using Gemini;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class R18DialogPanel : DialogPanelBase<R18Dialog, R18Dialog.ShowParameter>
    {
        #region SerializeField
        [SerializeField] private Button okButton;
        [SerializeField] private Button cancelButton;
        #endregion

        private R18Dialog.ShowParameter _param;

        public override bool UseDialogFrame => true;

        public void Refresh(R18Dialog.ShowParameter param)
        {
            _param = param;
        }

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // The handlers read _param when clicked, not at deploy, so a later Refresh still takes
            // effect. A null parameter or callback just hides the dialog.
            okButton.OnClick(_ =>
            {
                _param?.OnOk?.Invoke();
                _parentDialog.Hide();
            }, 0.5f);

            cancelButton.OnClick(_ =>
            {
                _param?.OnCancel?.Invoke();
                _parentDialog.Hide();
            }, 0.5f);

            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {

        }
    }
}
