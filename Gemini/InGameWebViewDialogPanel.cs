/*
 * The panel inside InGameWebViewDialog. On deploy it sets a fixed title and wires the close button
 * to hide the parent dialog. Refresh loads the given URL into the _viewSpace area through the UI
 * camera, and undeploy destroys the web view.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Utility;
using UnityEngine;

namespace Gemini
{
    public class InGameWebViewDialogPanel : DialogPanelBase<InGameWebViewDialog, string>
    {
        public override bool UseDialogFrame => true;

        [SerializeField]
        private RectTransform _viewSpace;
        [SerializeField] private ButtonHolderMediumWide closeButtonHolder;
        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Title = "Information";
            // The button hides the owning dialog rather than undeploying it; the web view is
            // destroyed only when the panel is undeployed.
            closeButtonHolder.Deploy(this).OnClick(b => {
                this._parentDialog.Hide();
            });
            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
            InGameWebView.Destroy();
        }

        public void Refresh(string url)
        {
            // Any exception from loading is logged and swallowed, so a bad URL leaves an empty
            // view instead of breaking the caller.
            try{
                InGameWebView.LoadUrlOnUI(url, _viewSpace, SceneModel.Camera.Ui);
            } catch(Exception ex)
            {
                GeLogger.Error(ex);
            }
        }
    }
}
