/*
 * Leader-change dialog that deploys one LeaderSelectDialogPanel and passes each show's parameter
 * to the panel's Refresh. ShowParameter carries the squad and a callback that receives the chosen
 * player unit id.
 */
using GeServerAgent.Model.Entity.ViewModel.Squad;
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini.Party
{
    public class LeaderSelectDialog : DialogComponentBase<LeaderSelectDialog.ShowParameter>
    {
        [SerializeField] private LeaderSelectDialogPanel dialogPanelPrefab;

        private LeaderSelectDialogPanel _dialogPanel;
        public Action OnSelected;

        /// <summary>
        /// Immutable argument for one showing: the squad whose leader is changed and the callback
        /// given the selected unit's PlayerUnitId.
        /// </summary>
        public class ShowParameter
        {
            public SquadEntity Squad { get; private set; }
            public Action<long> OnLeaderChange { get; private set; }
            public ShowParameter(SquadEntity squad, Action<long> onLeaderChange)
            {
                Squad = squad;
                OnLeaderChange = onLeaderChange;
            }
        }

        protected override void OnDialogShow(ShowParameter param)
        {
            // Nothing is refreshed if the dialog is shown before OnDialogDeploy has created the
            // panel.
            _dialogPanel?.Refresh(param);
        }

        protected override void OnDialogHide()
        {
        }

        protected override async Task OnDialogDeploy()
        {
            // The panel is deployed only once and then reused by every later show.
            if (null == _dialogPanel)
            {
                _dialogPanel = await dialogPanelPrefab.Deploy<LeaderSelectDialogPanel>(dialogPanelPrefab, this, new LayoutOption());
            }
        }

        protected override void OnDialogUndeploy()
        {
        }
    }
}
