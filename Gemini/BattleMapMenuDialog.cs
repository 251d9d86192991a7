/*
 * Opens the battle-map menu as a dialog and hands its arguments to a BattleMapMenuDialogPanel.
 * ShowDialog deploys the dialog from the shared prefab cache, enables the dimmer and shows it.
 * Deploy creates the panel once and reuses it, and each show passes the args to the panel's
 * Initialize. Hiding deactivates the game object.
 */
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GeServerAgent;
using GeServerAgent.Utility;
using GeServerAgent.Model.Entity.Define;
using Gemini.Resource.Cache;

namespace Gemini
{
    public class BattleMapMenuDialog : DialogComponentBase<BattleMapMenuDialog.DialogArgs>
    {
        [SerializeField] private BattleMapMenuDialogPanel dialogPanelPrefab;
        private BattleMapMenuDialogPanel _dialogPanel;

        /// <summary>
        /// Casts the deployer, which throws if it is not a MonoBehaviour.
        /// </summary>
        internal MonoBehaviour Parent => (MonoBehaviour)Deployer;

        public class DialogArgs
        {
            /// <summary>
            /// Switches the panel's acquired-material icon list on or off.
            /// </summary>
            public bool _isActiveActiveMaterialList;
            // 獲得アイテム情報
            public BattleMapAcquiredItems AcquiredTreasures { get; set; }
            // 現在の総ターン数
            public int TotalTurn { get; set; }
            // 終了可能かどうか
            public bool IsPermissionRetire { get; set; }
            /// <summary>
            /// The panel's exit button awaits onExit, and its close button awaits onClose before
            /// the dialog hides.
            /// </summary>
            public Func<Task> onExit;
            public Func<Task> onClose;
        }

        /// <summary>
        /// Holds the most recently shown instance.
        /// </summary>
        private static BattleMapMenuDialog _dialogInstance;
        public static async Task ShowDialog(DialogArgs args, IDeployerComponent deployer)
        {
            _dialogInstance = await CommonComponentPrefabCache.Instance.DeployBattleMapMenuDialog(deployer);

            _dialogInstance.Dimmer.Enabled = true;
            _dialogInstance.Show(args);
        }

        protected override void OnDialogShow(DialogArgs param)
        {
            _dialogPanel.Initialize(param);
        }

        protected override void OnDialogHide()
        {
            gameObject.SetActive(false);
        }

        protected override async Task OnDialogDeploy()
        {
            // Only the first deploy creates the panel.
            if (_dialogPanel == null)
            {
                var layoutOption = new LayoutOption();
                _dialogPanel = await dialogPanelPrefab.Deploy(dialogPanelPrefab, this, layoutOption);
            }
        }
    
        protected override void OnDialogUndeploy()
        {   
            
        }        
    }
}
