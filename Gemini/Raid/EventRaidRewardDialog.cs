/*
 * Shows a raid reward dialog whose panel is deployed once from a prefab and reused. Each show
 * fills the panel from ShowParameter and keeps the caller's close callback. On undeploy, the
 * panel's two acceptable reward quantities are passed back through that callback.
 */
using UnityEngine;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using System;
using System.Threading.Tasks;

namespace Gemini.Raid
{
    public class EventRaidRewardDialog : DialogComponentBase<EventRaidRewardDialog.ShowParameter>
    {
        [SerializeField]
        private EventRaidRewardDialogPanel _eventRaidRewardDialogPanelPrefab;
        
        EventRaidRewardDialogPanel _eventRaidRewardDialogPanel;
        
        private Action<int, int> OnClickClose;
        public override bool Animation => true;
        
        public EventRaidRewardDialogPanel Panel => _eventRaidRewardDialogPanel;

        protected async override Task OnDialogDeploy()
        {
            // The panel is created only on the first deploy and reused afterwards.
            if (_eventRaidRewardDialogPanel == null)
            {
                _eventRaidRewardDialogPanel = await _eventRaidRewardDialogPanelPrefab.Deploy<EventRaidRewardDialogPanel>(_eventRaidRewardDialogPanelPrefab, this, new LayoutOption(), null);
            }
        }

        protected override void OnDialogHide()
        {
        }

        protected override void OnDialogShow(ShowParameter param)
        {
            // The panel must already be deployed here, since OnDialogShow uses it directly.
            _eventRaidRewardDialogPanel.Initialize(param);
            
            OnClickClose = param.OnClickClose;
        }

        protected override void OnDialogUndeploy()
        {
            // The callback fires only when both the panel and a callback exist; it receives the
            // discover-defeat count first, then the total-damage count.
            if (_eventRaidRewardDialogPanel != null && OnClickClose != null)
            {
                OnClickClose?.Invoke(_eventRaidRewardDialogPanel.acceptableDiscoverDefeatRewardQuantity, _eventRaidRewardDialogPanel.acceptableTotalDamageRewardQuantity);
            }
        }

        public class ShowParameter
        {
            public RaidEventEntity RaidEvent { get; set; }
            public int AcceptableDiscoverDefeatRewardQuantity { get; set; }
            public int AcceptableTotalDamageRewardQuantity { get; set; }
            public Action<int, int> OnClickClose { get; set; }
        }
    }
}
