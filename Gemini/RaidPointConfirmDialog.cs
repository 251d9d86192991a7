/*
 * Dialog shell that deploys one RaidPointConfirmDialogPanel from a serialized prefab and hands the
 * panel the args when shown. Hiding and undeploying both drop the panel reference, so the next
 * deploy creates a new panel.
 */
using System.Threading.Tasks;
using Gemini;
using UnityEngine;

namespace Gemini
{
    public class RaidPointConfirmDialog : DialogComponentBase<RaidPointConfirmDialog.DialogArgs>
    {
        public class DialogArgs
        {
            public SceneModel Model { get; set; }

            public System.Action OnRecover { get; set; }

            public DialogArgs(SceneModel model, System.Action _onRecover)
            {
                Model = model;
                OnRecover = _onRecover;
            }

        }

        [SerializeField]
        private RaidPointConfirmDialogPanel raidPointConfirmDialogPanelPrefab;
        private RaidPointConfirmDialogPanel _panel;

        protected override async Task OnDialogDeploy()
        {
            // Skips deployment while a panel is still held, so repeated deploys without a hide
            // reuse the same panel.
            if (_panel == null)
            {
                // The panel is 700 wide and 300 high, with a left margin of -350, which is half
                // the width.
                var panel = await this.raidPointConfirmDialogPanelPrefab.Deploy(this.raidPointConfirmDialogPanelPrefab, this, new LayoutOption
                {
                    MarginLeft = -350,
                    Width = 700,
                    Height = 300,
                });
                _panel = panel;
            }
        }

        protected override void OnDialogUndeploy()
        {
            _panel = null;
        }

        protected override void OnDialogShow(DialogArgs param)
        {
            // If show arrives when no panel is held, the args are dropped and the panel never
            // receives OnRecover.
            _panel?.OnDialogShow(param);
        }

        protected override void OnDialogHide()
        {
            // Clearing the reference here makes the next OnDialogDeploy build a new panel.
            _panel = null;
        }
    }
}
