/*
 * A dialog shell around DungeonEscapeDialogPanel. It deploys the panel once, on first deploy, and
 * then hands each show's DialogArgs to the panel's Initialize. Hiding deactivates the dialog's
 * GameObject.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Entity.Define;


namespace Gemini {
    public class DungeonEscapeDialog : DialogComponentBase<DungeonEscapeDialog.DialogArgs> {
        [SerializeField]
        private DungeonEscapeDialogPanel dialogPanelPrefab;
        private DungeonEscapeDialogPanel _dialogPanel;
        static DungeonEscapeDialog _dialogInstance;

        /// <summary>
        /// Arguments for one showing. The panel reads DungeonName and AcquiredTreasures, and a null
        /// AcquiredTreasures leaves the gold, count and item displays untouched.
        /// </summary>
        public class DialogArgs {
            public string DungeonName { get; set; }
            public Func<Task> onExit;
            public Func<Task> onClose;
            public BattleMapAcquiredItems AcquiredTreasures { get; set; }
            public int TotalTurn { get; set; }
        }

        /// <summary>
        /// Casts the deployer. This throws if the deployer is not a MonoBehaviour.
        /// </summary>
        internal MonoBehaviour Parent => (MonoBehaviour)Deployer;

        public override bool Animation => true;

        protected override void OnDialogShow(DialogArgs param){
            _dialogPanel.Initialize(param);
        }

        protected override void OnDialogHide() {
            gameObject.SetActive(false);
        }

        protected override async Task OnDialogDeploy()
        {
            // The null check keeps a repeated deploy from creating a second panel.
            if (_dialogPanel == null)
            {
                LayoutOption layout = new LayoutOption();
                _dialogPanel = await dialogPanelPrefab.Deploy<DungeonEscapeDialogPanel>(dialogPanelPrefab, this, layout);
            }
        }

        protected override void OnDialogUndeploy() {
            _dialogInstance = null;
        }
    }
}
