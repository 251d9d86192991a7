/*
 * Dialog that deploys one event page panel and, on each show, forwards an optional event id to
 * that panel's EventId property. The panel is deployed only while no reference is held, and
 * undeploying drops the reference so the next deploy creates a fresh panel.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
    public class EventPageDialog : DialogComponentBase<EventPageDialog.ShowParameterType>
    {
        public class ShowParameterType
        {
            public long? EventId { get; set; }
        }

        [SerializeField] private EventPagePanel halloweenEventPagePanelPrefab;
        EventPagePanel _eventPagePanel;

        protected override async Task OnDialogDeploy()
        {
            if (_eventPagePanel == null)
            {
                var layoutOption = new LayoutOption();
                _eventPagePanel = await halloweenEventPagePanelPrefab.Deploy(halloweenEventPagePanelPrefab, this, layoutOption);
            }
        }
        protected override void OnDialogHide() { return; }

        protected override void OnDialogShow(ShowParameterType param)
        {
            if (_eventPagePanel != null)
            {
                // When the panel is not deployed yet, or no id is given, the panel keeps its
                // current event id.
                if (param.EventId.HasValue)
                    _eventPagePanel.EventId.Value = param.EventId.Value;
            }
        }

        protected override void OnDialogUndeploy()
        {
            _eventPagePanel = null;
        }
    }
}
