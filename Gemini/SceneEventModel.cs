/*
 * Shows event dialogs for a scene: event page, raid event, vote event and event list. Each dialog
 * is deployed from its prefab into the given deployer on first use and kept in a field, so later
 * calls reuse the same instance instead of deploying again.
 */
namespace Gemini
{
    using UnityEngine;
    using GeServerAgent.Model.Service;
    using System.Threading.Tasks;
    using Gemini.Raid;

    public class SceneEventModel : DeployerBinder
    {
        [SerializeField]
        private RaidEvent raidEventPrefab;
        private RaidEvent _raidEvent;

        [SerializeField]
        private VoteEventDialog voteEventDialogPrefab;
        private VoteEventDialog _voteEventDialog;

        [SerializeField]
        protected EventPageDialog eventPageDialogPrefab;
        protected EventPageDialog _eventPageDialog;

        [SerializeField]
        private EventListDialog eventListDialogPrefab;
        private EventListDialog _eventListDialog;

        public async Task ShowPanelEvent(IDeployerComponent deployer, long eventId)
        {
            if (_eventPageDialog == null)
            {
                // Calling again with another eventId re-shows the existing instance with the new
                // id rather than creating a second dialog.
                _eventPageDialog = await DialogComponentBase<EventPageDialog.ShowParameterType>.DeployAsDialog<EventPageDialog>(eventPageDialogPrefab, deployer);
            }
            _eventPageDialog.Show(new EventPageDialog.ShowParameterType
            {
                EventId = eventId
            });
        }

        public async Task ShowPanelRaidEvent(RaidEvent.ShowParameter param, IDeployerComponent deployer)
        {
            // Only the first call does anything here. Once _raidEvent is set, later calls neither
            // fetch reward data nor show the dialog.
            if (_raidEvent == null)
            {
                // 報酬情報を取得
                RaidEventService.RaidEventPanelInfo raidEventPanelInfo =
                            await RaidEventService.Instance.GetCurrentEventQuest(param.RaidEvent.RaidEventId);
                // Reward quantities are read from the service response for this raid event's id
                // before the dialog is deployed, then copied into param just before Show so the
                // panel receives them.
                int acceptableDiscoverDefeatRewardQuantity = raidEventPanelInfo.AcceptableDiscoverDefeatRewardQuantity;
                int acceptableTotalDamageRewardQuantity = raidEventPanelInfo.AcceptableTotalDamageRewardQuantity;

                // ダイアログ生成
                _raidEvent = await DialogComponentBase<RaidEvent.ShowParameter>.DeployAsDialog<RaidEvent>(raidEventPrefab, deployer);

                // 報酬パネルに値をセット
                param.AcceptableDiscoverDefeatRewardQuantity = acceptableDiscoverDefeatRewardQuantity;
                param.AcceptableTotalDamageRewardQuantity = acceptableTotalDamageRewardQuantity;

                _raidEvent.Show(param);
            }
        }

        public async Task ShowPanelVoteEvent(IDeployerComponent deployer, long eventId)
        {
            if (_voteEventDialog == null)
            {
                _voteEventDialog = await DialogComponentBase<EventPageDialog.ShowParameterType>.DeployAsDialog<VoteEventDialog>(voteEventDialogPrefab, deployer);
            }
            // Show runs before InitilaizePanel, and the returned task completes only after the
            // panel has finished initialising.
            _voteEventDialog.Show(new VoteEventDialog.ShowParameter
            {
                VoteEventId = eventId
            });
            await _voteEventDialog.InitilaizePanel();
        }

        public async Task ShowEventListDialog(IDeployerComponent deployer)
        {
            if (_eventListDialog == null)
            {
                _eventListDialog = await DialogComponentBase<EventListDialog.ShowParameterType>.DeployAsDialog<EventListDialog>(eventListDialogPrefab, deployer);
            }
            // The event list takes no parameters, so each call shows it with a fresh empty
            // parameter object.
            _eventListDialog.Show(new EventListDialog.ShowParameterType());
        }

        /// <summary>
        /// Binding to a scene model needs no work here.
        /// </summary>
        public override void Bind(SceneModel model)
        {

        }
    }
}
