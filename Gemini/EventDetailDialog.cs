/*
 * Hosts an event-detail panel inside a dialog. The panel is deployed from a prefab the first time
 * the dialog deploys, and each show passes the chosen event id to it. Undeploying drops the
 * reference, so the next deploy builds a fresh panel.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Gemini
{
    public class EventDetailDialog : DialogComponentBase<EventDetailDialog.ShowParameterType>
    {
        [SerializeField] private EventDetailPanel eventDetailPanelPrefab;
        private EventDetailPanel _eventDetailPanel;

        protected override async Task OnDialogDeploy()
        {
            if (_eventDetailPanel == null)
            {
                var option = new LayoutOption();
                _eventDetailPanel = await eventDetailPanelPrefab.Deploy(eventDetailPanelPrefab, this, option);
            }
            // Reassigned on every deploy, so the close handler tears down the in-game web view.
            OnCloseButtonClick = () => { global::InGameWebView.Destroy(); };
        }

        protected override void OnDialogHide()
        {
        }

        protected override void OnDialogShow(ShowParameterType param)
        {
            // If show arrives before deploy has produced the panel, the event id is ignored.
            if (_eventDetailPanel != null)
            {
                _eventDetailPanel.Initialize(param.EventId);
            }
        }

        protected override void OnDialogUndeploy()
        {
            _eventDetailPanel = null;
        }

        public class ShowParameterType
        {
            public long EventId { get; set; }
        }
    }
}
