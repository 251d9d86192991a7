/*
 * Confirmation dialog wrapping the unit count limit panel. ShowDialog deploys one static instance
 * on first use and reuses it. Show passes the args to OnDialogShow, which sets the panel title.
 * The panel binds its own buttons and reads the counts when deployed.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini.Quest
{
    public class UnitCountLimitDialog : DialogComponentBase<UnitCountLimitDialog.DialogArgs>
    {
        public class DialogArgs
        {
            public string Title = "確認";
        }

        [SerializeField]
        private UnitCountLimitDialogPanel dialogPanelPrefab;
        private UnitCountLimitDialogPanel _dialogPanel;

        private static UnitCountLimitDialog _dialogInstance;

        internal MonoBehaviour Parent => Deployer as MonoBehaviour;

        public static async Task ShowDialog(DialogArgs args, IDeployerComponent deployer)
        {
            if (_dialogInstance == null)
            {
                _dialogInstance = await SingletonMonoBehaviour<Resource.Cache.QuestComponentPrefabCache>.Instance.DeployUnitCountLimitDialog(deployer);
            }

            // The dimmer is off both here and in OnDialogDeploy, so this dialog is never shown
            // dimmed.
            _dialogInstance.Dimmer.Enabled = false;
            _dialogInstance.Show(args);
        }

        protected override void OnDialogShow(DialogArgs param)
        {
            _dialogPanel.Title = param.Title;
        }

        protected override void OnDialogHide()
        {
        }

        protected override async Task OnDialogDeploy()
        {
            // The panel is deployed once. OnDialogUndeploy drops the reference, so the next deploy
            // creates a new one.
            if (_dialogPanel == null)
            {
                _dialogPanel = await dialogPanelPrefab.Deploy(dialogPanelPrefab, this, new LayoutOption());
            }

            Dimmer.Enabled = false;
        }

        protected override void OnDialogUndeploy()
        {
            _dialogPanel = null;
        }
    }
}
