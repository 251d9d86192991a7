/*
 * Runs one shared dialog instance at a time. ShowDialog deploys it through PartyPagePrefabCache
 * and shows it with the given args. On deploy, the dialog creates its panel once, and on show it
 * hands the args to the panel's Initialize. Undeploying clears the shared instance so that a later
 * ShowDialog deploys a fresh one.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using Gemini.Resource.Cache;
using UnityEngine;

namespace Gemini
{
    public class SquadAutoDialog : DialogComponentBase<SquadAutoDialog.DialogArgs>
    {
        public class DialogArgs
        {
            public BattleAttribute BattleAttribute { get; set; }
            public SquadEntity Squad { get; set; }
            public Action OnCancel;
            public Action<OrganizationAttributeType, OrganizationConditionType> OnOk;
        }

        [SerializeField]
        private SquadAutoDialogPanel dialogPanelPrefab;

        private SquadAutoDialogPanel _dialogPanel;

        protected override void OnDialogHide()
		{
		}

        /// <summary>
        /// The cast throws InvalidCastException if the deployer is not a MonoBehaviour.
        /// </summary>
        internal MonoBehaviour Parent => (MonoBehaviour)Deployer;

        private static SquadAutoDialog _dialogInstance;

        public static async Task ShowDialog(DialogArgs args, IDeployerComponent deployer)
        {
            // While an instance is recorded, a repeated call does nothing and its new args are
            // ignored.
            if (_dialogInstance == null)
            {
                _dialogInstance = await SingletonMonoBehaviour<PartyPagePrefabCache>.Instance.DeploySquadAutoDialog(deployer);
                _dialogInstance.Show(args);
            }
        }

        public static void HideDialog()
        {
            // Hiding leaves _dialogInstance set, so ShowDialog stays a no-op until undeploy clears
            // it.
            if (_dialogInstance != null)
            {
                _dialogInstance.Hide();
            }
        }

        protected override async Task OnDialogDeploy()
        {
            if (_dialogPanel == null)
            {
                // The panel is created only on the first deploy, with a fixed height of 362.
                var layout = new LayoutOption { Height = 362 };
                _dialogPanel = await dialogPanelPrefab.Deploy(dialogPanelPrefab, this, layout);
            }
        }
        
        protected override void OnDialogShow(DialogArgs param) => _dialogPanel.Initialize(param);

        protected override void OnDialogUndeploy()
        {
            // Clearing the static field is what lets the next ShowDialog deploy again.
            _dialogInstance = null;
        }
    }
}
