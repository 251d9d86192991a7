/*
 * Placeholder detail tab: loading, editability, deploy and undeploy do nothing, and SetVisible
 * only toggles the game object.
 */
using System.Threading.Tasks;
using GeServerAgent.Model.Service;
using UnityEngine;

namespace Gemini
{
    public class StatusDetailComponent : DeployableComponentBase, IDetailComponent
    {
        /// <summary>
        /// Completes without awaiting anything.
        /// </summary>
        public async Task LoadAsync(DetailDialogArgs args)
        {
        }

        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }
        
        public void SetEditable(bool editable)
        {
            
        }
        
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            return Task.CompletedTask;
        }
        
        public override void OnUndeploy()
        {

        }
    }
}
