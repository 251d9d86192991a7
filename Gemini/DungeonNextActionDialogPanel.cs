/*
 * Panel that lets the player choose between leaving the dungeon and going on to the next stage in
 * the same section. On deploy it reads the current stage and the next stage once, then fills the
 * floor, recommended-power and top-squad-power labels. The back button opens an escape dialog
 * showing the quest name and the treasures acquired so far. The next button fades out the parent
 * dialog, clears the current stage, starts the captured next stage and reloads the scene only when
 * a quest comes back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Profile;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;
using static GeServerAgent.ServerProvider;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GeServerAgent;

namespace Gemini
{
    public class DungeonNextActionDialogPanel : DialogPanelBase<DungeonNextActionDialog, DungeonNextActionDialog.DialogArgs>
    {
        [SerializeField]
        private Text currentFloor;
        [SerializeField]
        private Text nextFloor;

        [SerializeField]
        private Text recommendPower;
        
        [SerializeField]
        private Text topPower;

        
        [SerializeField]
        private Button backButton;

        [SerializeField]
        private Button nextButton;
        [SerializeField] private DungeonEscapeDialog dungeonEscapeDialog;
        /// <summary>
        /// Escape dialog instance, deployed on the first back-button click and reused on every
        /// later click.
        /// </summary>
        private DungeonEscapeDialog _dungeonEscapeDialog;
        public override bool UseDialogFrame
        {
            get
            {
                return true;
            }
        }

        private string title = "行動選択";

        private DungeonNextActionDialog Parent
        {
            get
            {
                return (DungeonNextActionDialog) _parentDialog;
            }
        }
        
        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            this.Title = title;
            
            var current = Model.Dungeon.GetCurrentDungeonStage();
            // Both handlers below capture this value, so the stage started by the next button is
            // the one read at deploy time, not one re-queried at click time.
            var next = Model.Dungeon.GetSameSectionNextStage();

            this.recommendPower.text = $"推奨総合戦闘力 {next.RecommendedTotalPower}";
            // Shows the highest TotalPower among all squads in the quest context, for comparison
            // with the recommended value above.
            this.topPower.text = $"最も総合力が高い部隊 {Model.Quest.Context.Squads.Max(s => s.TotalPower())}";
            // A missing current or next stage leaves the floor label as an empty string.
            this.currentFloor.text = current?.FloorNumber.ToString() ?? "";
            this.nextFloor.text = next?.FloorNumber.ToString() ?? "";
            
            this.backButton.OnClick(async button =>
            {
                if (_dungeonEscapeDialog == null)
                {
                    _dungeonEscapeDialog = await DialogComponentBase<DungeonEscapeDialog.DialogArgs>.DeployAsDialog(dungeonEscapeDialog, this);
                }

                // The arguments are rebuilt on each click, so the treasure list reflects what was
                // acquired by the time of that click.
                var param = new DungeonEscapeDialog.DialogArgs()
                {
                    DungeonName = Model.Quest.Context.QuestName,
                    AcquiredTreasures = CommonQuestService.Instance.GetAcquiredTreasures()
                };
                
                _dungeonEscapeDialog.Show(param);
            });
            
            this.nextButton.OnClick(async button =>
            {
                try
                {
                    // The parent fades out first, and ClearStage is awaited before
                    // StartDungeonStage, so the next stage is requested only after the current one
                    // is cleared.
                    Parent.FadeOut();
              
                    await Model.CommonQuest.ClearStage();
                    var quest = await GeServerAgent.ServerProvider.Model.Dungeon.StartDungeonStage(next);
                    // When StartDungeonStage returns null, no reload happens.
                    if (quest != null)
                    {
                        await this.SceneModel.Loader.ReLoad();
                    }
                }
                catch (Exception e)
                {
                    // An exception from fading, clearing or starting the stage is passed to the
                    // shared handler instead of escaping the async click handler.
                    ExceptionHandler.Instance.Handle(e);
                }
            });

            // All deploy work is synchronous, so a completed task is returned.
            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
        }
    }
}
