/*
 * Deployable component holding a start button and two text labels. Deploy returns a completed task
 * and undeploy does nothing, so none of them are set here.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class RaidStartButton : DeployableComponentBase
    {
        [SerializeField] private Button startButton;
        [SerializeField] private Text startButtonText;
        [SerializeField] private Text itemCountText;


        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }
    }
}
