/*
 * Shows an event's detail page in an in-game web view placed in the view-space rect, without the
 * dialog frame, and closes it through its own button.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Utility;
using GeServerAgent.Model.Config;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class EventDetailPanel : DialogPanelBase<EventDetailDialog, EventDetailDialog.ShowParameterType>
    {
        [SerializeField]
        Button closeButton;

        [SerializeField]
        RectTransform _viewSpace;

        public override bool UseDialogFrame
        {
            get { return false; }
        }

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            closeButton.OnClick(_ =>
            {
                InGameWebView.Destroy();
                _parentDialog.Hide();
            });

            return Task.CompletedTask;
        }

        public void Initialize(long eventId)
        {
            // For event 42 the URL ends in index_sp.html?eventId=42&v= followed by the current
            // local time as 14 digits from year to second, so loads made in different seconds use
            // different URLs.
            string uri = RestApiConfig.Instance.BaseEndpoint + "/event_panel_html/index_sp.html?";
            uri += $"eventId={eventId}&";
            uri += $"v={DateTime.Now.ToString("yyyyMMddHHmmss")}";
            try
            {
                InGameWebView.LoadUrlOnUI(uri, _viewSpace, SceneModel.Camera.Ui);
            }
            catch (Exception e)
            {
                // Load failures are logged and not rethrown.
                GeLogger.Error(e);
            }
        }

        protected override void OnPanelUndeploy() { }
    }
}
