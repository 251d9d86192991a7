/*
 * Deployable panel that shows one text label; deploy and undeploy do no work, so the label keeps
 * whatever ChangeMessage last set.
 */
using static GeServerAgent.ServerProvider;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Party
{
    public class PartySellMessagePanel : DeployableComponentBase
    {
        [SerializeField]
        private Text message;

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Returns an already finished task, so deployment completes at once with nothing to
            // await.
            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }

        
        /// <summary>
        /// Replaces the text of the message label.
        /// </summary>
        public void ChangeMessage(String msg) 
        {
            message.text = msg;
        }
    }
}
