/*
 * Base header for deployable lists; its deploy step finishes at once and its undeploy step does
 * nothing.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
    public class ListHeaderBase : DeployableComponentBase
    {
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }
    }
}
