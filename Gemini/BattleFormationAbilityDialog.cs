/*
 * Shows the battle formation ability panel as a dialog. The static ShowDialog deploys the dialog
 * from DialogPrefabCache, keeps it in a static field and shows it with the given formation. The
 * show hook hands that formation to the panel, and the deploy hook creates the panel once. The
 * hide and undeploy hooks drop the references again.
 */
using System;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.ViewModel.BattleFormation;
using UnityEngine;

namespace Gemini
{
    public class BattleFormationAbilityDialog : DialogComponentBase<BattleFormationAbilityDialog.DialogArgs>
    {
        public class DialogArgs
        {
            public BattleFormationEntity BattleFormation { get; private set; }

            public DialogArgs(BattleFormationEntity battleFormation)
            {
                BattleFormation = battleFormation;
            }
        }


        [SerializeField] private Gemini.BattleFormationAbilityDialogPanel dialogPanelPrefab;

        private Gemini.BattleFormationAbilityDialogPanel _dialogPanel;

        /// <summary>
        /// Holds the instance most recently shown by ShowDialog; OnDialogHide sets it back to null.
        /// </summary>
        private static BattleFormationAbilityDialog _dialogInstance;

        public static async Task ShowDialog(DialogArgs args, IDeployerComponent deployer)
        {
            _dialogInstance = await DialogPrefabCache.Instance.DeployBattleFormationAbilityDialog(deployer);

            _dialogInstance.Show(args);
        }

        public class DialogResult
        {
        }

        public Action<DialogResult> OnOk;

        protected override void OnDialogShow(DialogArgs param)
        {
            // The null-conditional call skips the refresh when no panel has been deployed yet, so
            // in that case nothing is filled in for this formation.
            _dialogPanel?.Refresh(param.BattleFormation);
        }

        protected override void OnDialogHide()
        {
            _dialogInstance = null;
        }

        protected override async Task OnDialogDeploy()
        {


            // The panel is deployed only when none is held, so repeated deploys reuse the existing
            // panel until OnDialogUndeploy clears the field.
            if (null == _dialogPanel)
            {
                _dialogPanel = await Deploy(dialogPanelPrefab, this);
            }
        }

        protected override void OnDialogUndeploy()
        {
            _dialogPanel = null;
        }
    }
}
