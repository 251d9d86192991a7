/*
 * List header with sort and summon buttons. OnDeploy gives both buttons click handlers with empty
 * bodies and returns a completed task. Undeploy and the private ChangeParty do nothing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using UniRx;

namespace Gemini
{
    public class QuestRaidSortHeader : ListHeaderBase
    {
        [SerializeField] private Button sortButton;

        [SerializeField] private Button summonButton;

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            sortButton.OnClick(button => { });

            summonButton.OnClick(button => { });

            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }

        private void ChangeParty(List<QuestPartyNumber> list, int partyNo)
        {
        }
    }
}
