/*
 * Hosts an event-list panel in a dialog. The panel is deployed from a prefab once and kept, and
 * its Initialize is awaited on every deploy. The list is therefore refreshed there rather than on
 * show, which takes an empty parameter and does nothing.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Gemini
{
    public class EventListDialog : DialogComponentBase<EventListDialog.ShowParameterType>
    {
        [SerializeField] private EventListPanel EventListPanelPrefab;
        private EventListPanel _eventListPanel;

        protected override async Task OnDialogDeploy()
        {
            if (_eventListPanel == null)
            {
                _eventListPanel = await EventListPanelPrefab.Deploy(EventListPanelPrefab, this, new LayoutOption());
            }

            await _eventListPanel.Initialize();
        }

        protected override void OnDialogHide()
        {
        }

        protected override void OnDialogShow(ShowParameterType param)
        {
        }

        protected override void OnDialogUndeploy()
        {
            // Clearing the reference makes the next deploy build a new panel.
            _eventListPanel = null;
        }

        public class ShowParameterType
        {
            public ShowParameterType()
            {
            }
        }
    }
}
