/*
 * Dialog panel drawn inside a dialog frame. On deploy it sets the frame title to a fixed text. The
 * yes and no buttons and the Raid property get no handlers or use in this class.
 */
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class RaidReliefReqestDialogPanel :
        DialogPanelBase<RaidReliefReqestDialog, RaidReliefReqestDialog.ShowParameter>
    {
        public override bool UseDialogFrame => true;

        [SerializeField] private Button yes;
        [SerializeField] private Button no;
        private string title = "救援要請";

        private RaidReliefReqestDialog Parent => _parentDialog;

        public RaidQuestEntity Raid { get; set; }


        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Title = title;

            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
        }
    }
}
