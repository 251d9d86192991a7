/*
 * Dialog that wraps a vote event panel. Deploy creates the panel once from its prefab. Show hands
 * the panel the event id parameter, and InitilaizePanel must then be called on its own to make the
 * panel load. Undeploy only forgets the reference, so the next deploy builds a new panel.
 */
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Vote;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini {
    public class VoteEventDialog : DialogComponentBase<VoteEventDialog.ShowParameter>
    {
        public class ShowParameter
        {
            public long VoteEventId { get; set; }
        }

        [SerializeField] VoteEventPanel voteEventPanelPrefab;
        VoteEventPanel _voteEventPanel;

        protected override async Task OnDialogDeploy()
        {
            if (_voteEventPanel == null)
            {
                // The null check keeps an existing panel if deploy runs again without an undeploy
                // in between.
                _voteEventPanel = await voteEventPanelPrefab.Deploy<VoteEventPanel>(voteEventPanelPrefab, this, new LayoutOption());
            }
        }

        protected override void OnDialogHide()
        {
        }

        protected override void OnDialogShow(ShowParameter param)
        {
            if (_voteEventPanel != null)
            {
                // If show runs before deploy has created the panel, the parameter is silently
                // dropped and a later InitilaizePanel also does nothing.
                _voteEventPanel.Param = param;
            }
        }
        
        public async Task InitilaizePanel()
        {
            if (_voteEventPanel != null)
            {
                await _voteEventPanel.Initialize();
            }
        }

        protected override void OnDialogUndeploy()
        {
            _voteEventPanel = null;
        }
    }
}
