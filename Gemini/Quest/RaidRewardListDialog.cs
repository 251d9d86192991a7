/*
 * Hosts the raid reward list page dialog. OnDialogDeploy deploys its panel once from the
 * serialized prefab and resizes it for wider screens. OnDialogShow forwards the chosen raid to the
 * panel's Initialize, which loads and displays the rewards.
 */
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using Gemini.Resource.Cache;
using static Gemini.ParagraphLayout;
using UnityEngine;
using UniRx;

namespace Gemini.Quest
{
    public class RaidRewardListDialog : PageDialogComponentBase<QuestModel, RaidRewardListDialog.DialogArgs>
    {
        /// <summary>
        /// Carries the raid whose RaidQuestId the panel uses to request rewards and whose name,
        /// level and weak attribute fill the header.
        /// </summary>
        public class DialogArgs
        {
            public RaidQuestEntity Raid { get; set; }

            public DialogArgs(RaidQuestEntity raid)
            {
                Raid = raid;
            }
        }
        [SerializeField]
        private RaidRewardListDialogPanel raidRewardListDialogPanelPrefab;
        private RaidRewardListDialogPanel _raidRewardListDialogPanel;

        
        /// <summary>
        /// The dialog is animated with no easing curve.
        /// </summary>
        public override bool Animation => true;

        public override CurveUtil.Easing Easing => CurveUtil.Easing.None;

        protected override void OnDialogShow(DialogArgs param)
        {
            _raidRewardListDialogPanel.Initialize(param);
            
        }
        
        protected override void OnDialogHide()
        {
        }

        

        protected override async Task OnDialogDeploy()
        {
            // The null check keeps the panel from being deployed again on later deploys while the
            // field still holds it.
            if (_raidRewardListDialogPanel == null)
            {
                _raidRewardListDialogPanel =
                    await raidRewardListDialogPanelPrefab.Deploy<RaidRewardListDialogPanel>(
                        raidRewardListDialogPanelPrefab, this, new LayoutOption());
                _raidRewardListDialogPanel.transform.TryResizeForWiderScreen();
            }
        }

        protected override void OnDialogUndeploy()
        {
        }
    }
}
