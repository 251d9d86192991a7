/*
 * Shows one shared dialog with a friend's or guest's squad details. ShowDialog deploys the dialog
 * through the prefab cache on first use and reuses the static instance afterwards. Deploy creates
 * the inner panel once, and each Show passes the args on to it.
 */
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Friend;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class FriendSquadDialog : DialogComponentBase<FriendSquadDialog.DialogArgs>
    {
        /// <summary>
        /// When both are set, the panel uses Friend and ignores guest; Title defaults to the
        /// combat-power heading.
        /// </summary>
        public class DialogArgs
        {
            public FriendEntity Friend;
            public GuestSquadEntity guest;
            public string Title = "戦力詳細";
        }

        [SerializeField]
        private FriendSquadDialogPanel dialogPanelPrefab;
        
        private FriendSquadDialogPanel _dialogPanel;
        

        private static FriendSquadDialog _dialogInstance;

        internal MonoBehaviour Parent => (MonoBehaviour)Deployer;

        /// <summary>フレンド詳細ダイアログを表示する</summary>
        public static async Task ShowDialog(DialogArgs args, IDeployerComponent deployer)
        {
            // The instance is static, so every caller after the first reuses the same deployed
            // dialog.
            if (_dialogInstance == null)
            {
                _dialogInstance = await DialogPrefabCache.Instance.DeployFriendSquadDialog(deployer);
            }
            
            // The dialog's own dimmer stays off; the panel deploys its own dimmer button that
            // hides the dialog.
            _dialogInstance.Dimmer.Enabled = false;
            _dialogInstance.Show(args);
        }

        protected override void OnDialogShow(DialogArgs param)
        {
            // Title is set before Initialize fills the squad contents.
            _dialogPanel.Title = param.Title;

            _dialogPanel.Initialize(param);
        }

        protected override void OnDialogHide()
        {
        }

        protected override async Task OnDialogDeploy()
        {
            if (_dialogPanel == null)
            {
                _dialogPanel = await dialogPanelPrefab.Deploy(dialogPanelPrefab, this, new LayoutOption());
            }
            
            Dimmer.Enabled = false;
        }

        protected override void OnDialogUndeploy()
        {
            // Clearing the reference makes the next deploy create a fresh panel.
            _dialogPanel = null;
        }
    }
}
