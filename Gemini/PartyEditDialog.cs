/*
 * Shows the party edit dialog with its squads, an initial squad and slot, an edit-fix callback and
 * a guest flag. ShowDialog deploys the dialog through the party page prefab cache only when no
 * instance is stored; after that it reuses the stored one. On each call it enables the dimmer,
 * fades in with the args and passes them to the panel's Initialize. OnDialogDeploy creates the
 * panel once with a default layout. The show and hide hooks are empty, so the panel receives the
 * args only through ShowDialog.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Squad;

namespace Gemini
{
    public class PartyEditDialog : DialogComponentBase<PartyEditDialog.DialogArgs>
    {
        #region public parameter

        public class DialogArgs
        {
            public List<SquadEntity> Squads { get; set; }
            public int InitialSquadNumber { get; set; }
            public int InitialSlotNumber { get; set; }
            public Action OnEditFix { get; set; }
            public bool IsGuest { get; set; }
        }

        #endregion

        [SerializeField] private PartyEditDialogPanel partyEditDialogPanelPrefab; //編成パネルのプレハブ

        public PartyEditDialogPanel _partyEditDialogPanel;
        /// <summary>
        /// No method here clears this static field, so after the first deployment later ShowDialog
        /// calls skip deploying and reuse the instance.
        /// </summary>
        public static PartyEditDialog _dialogInstance;


        /// <summary>
        /// 外部からダイアログを表示する際のメソッド
        /// </summary>
        /// <param name="args"></param>
        /// <param name="deployer"></param>
        /// <returns></returns>
        public static async Task ShowDialog(DialogArgs args, IDeployerComponent deployer)
        {
            if (_dialogInstance == null)
            {
                _dialogInstance = await SingletonMonoBehaviour<PartyPagePrefabCache>.Instance.DeployPartyEditDialog(deployer);
            }
            
            // Runs on every call, including reuse: the dimmer is enabled, the dialog fades in with
            // the args, and then the panel is initialized with the same args.
            _dialogInstance.Dimmer.Enabled = true;
            _dialogInstance.FadeIn(args);
            _dialogInstance._partyEditDialogPanel.Initialize(args);
        }

        protected override async Task OnDialogDeploy()
        {
            if (_partyEditDialogPanel == null)
            {
                _partyEditDialogPanel = await partyEditDialogPanelPrefab.Deploy<PartyEditDialogPanel>(partyEditDialogPanelPrefab, this, new LayoutOption());
            }
        }

        protected override void OnDialogUndeploy()
        {
            // Clearing the reference makes the next OnDialogDeploy create a new panel instead of
            // reusing the old one.
            _partyEditDialogPanel = null;
        }

        protected override void OnDialogShow(DialogArgs param)
        {
           
        }

        protected override void OnDialogHide()
        {
           
        }
    }
}
