/*
 * Builds and refreshes the stage list panel of the quest screen for the quest type that the page
 * model has selected. On first entry it subscribes to page-model streams that hide, show or
 * rebuild the list. On each entry it picks the scene type, deploys the shared list panel once and
 * calls SetIcon. SetIcon hands off to one of three icon builders by quest type; the dungeon
 * builder puts the next openable section at the head and then reuses the generic builder. Icon
 * clicks write the chosen stage and quest type into the page model and set the view layer flag,
 * which moves to the next screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Service;
using ServerProvider = GeServerAgent.ServerProvider;
using GeServerAgent.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Quest
{
    public class QuestStageListViewLayer : QuestListLayerBase
    {
        public override ViewLayerFlagName MyLayerFlagName => ViewLayerFlagName.QuestStageList;
        /// <summary>
        /// Starts as Event and is overwritten in OnEnterViewLayer from the selected quest type; it
        /// keeps its last value when no quest type is selected.
        /// </summary>
        UiSceneType? _mySceneType = UiSceneType.Event;
        
        protected override UiSceneType? MySceneType => _mySceneType;
        
        protected override DestinationPageType MyPageType { get; }
        
        /// <summary>
        /// ステージ画面を初めて表示する際に行う初期化処理
        /// </summary>
        /// <param name="isFirstEnter">初回起動フラグ</param>
        /// <returns></returns>
        protected override Task OnEnterPage(bool isFirstEnter)
        {
            // Subscriptions are made only on the first entry so that later entries do not stack
            // duplicate handlers; AddTo ties each one to this component's lifetime.
            if (isFirstEnter)
            {
                SceneModel.View.OnLayerLeaveFrom(ViewLayerFlagName.QuestStageList)
                    .Subscribe(_ => { gameObject.SetActive(false); })
                    .AddTo(this);
                PageModel.OnShowStageList
                    .Subscribe(show => { gameObject.SetActive(show); })
                    .AddTo(this);
                // A new stage list and a difficulty change both rebuild every icon through
                // SetIcon, which does nothing until the list panel has been deployed.
                PageModel.OnSetStageList
                    .Subscribe(show => { SetIcon(); })
                    .AddTo(this);
                PageModel.OnDifficulty
                    .Subscribe(difficulty => { SetIcon(); })
                    .AddTo(this);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// ステージ画面への遷移モーション終了直後に行う初期化処理
        /// </summary>
        /// <param name="isFirstEnter">初回起動フラグ</param>
        /// <returns></returns>
        protected override async Task OnEnterViewLayer(bool isFirstEnter)
        {
            // The flag is raised for the whole setup, including the awaited panel deployment, and
            // lowered again at the end.
            SceneModel.View.NonAnimationBlock = true;

            PageModel.SetReturnAreaActive(true);
            // For normal quests the map zone is pushed to the current area zone before the list is
            // built.
            if (PageModel.SelectedQuestType != null)
            {
                if (PageModel.SelectedQuestType == QuestType.NormalQuest)
                {
                    PageModel.SetZoneToPoint.OnNext(PageModel.currentAreaZone.Value);
                }
            }

            // TrialQuest and DayOfWeekQuest have no case here, so they fall into the default
            // branch and use the Event scene type.
            if (PageModel.SelectedQuestType != null)
            {
                switch (PageModel.SelectedQuestType.Value)
                {
                    case QuestType.NormalQuest:
                        _mySceneType = UiSceneType.Normal;
                        break;
                    case QuestType.DungeonQuest:
                        _mySceneType = UiSceneType.Dungeon;
                        break;
                    case QuestType.RaidQuest:
                        _mySceneType = UiSceneType.RaidPointSelect;
                        break;
                    case QuestType.ReprintRegularQuest:
                        _mySceneType = UiSceneType.ReprintRegularQuest;
                        break;
                    default:
                        _mySceneType = UiSceneType.Event;
                        break;
                }
            }
            gameObject.SetActive(true);
            
            // Fixed pixel layouts for the panel, its inner list and the follow element; they take
            // effect only on the first entry, when the panel is deployed.
            var layoutOption = new LayoutOption
            {
                Width = 590,
                Height = 520,
                MarginLeft = 675,
                MarginTop = 15,
                UseCenterAnchor = true
            };

            var listLayoutOption = new ListLayoutOption
            {
                Width = 504,
                Height = 370,
                MarginTop = 70,
                MarginLeft = 43,
                SpacingScrollbarForSide = 8,
                UseCenterAnchor = true
            };

            var followLayoutOption = new LayoutOption
            {
                MarginTop = 35,
                MarginLeft = 27
            };

            // The panel is created once and kept; later entries reuse it and only refresh its
            // icons.
            if (listPanel == null)
            {
                listPanel = await QuestComponentPrefabCache.Instance.DeployQuestListPanel(this, layoutOption, listLayoutOption, followLayoutOption);
            }

            // The unit-limit dialog opens only when the limit is exceeded, LimitAlready is still
            // false and the quest type is not a dungeon; this test reads questType rather than
            // SelectedQuestType.
            if (PageModel.CheckUnitLimitOver() && PageModel.LimitAlready == false && PageModel.questType.Value != QuestType.DungeonQuest)
            {
                PageModel.ShowUnitLimitDialog.OnNext(this);
            }

            SetIcon();
            
            // On screens wider than 16:9 the panel takes the shared wide-screen scale and is
            // shifted 30 units to the right.
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                listPanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                listPanel.transform.localPosition = new Vector2(30f, 0f);
            }
            SceneModel.View.NonAnimationBlock = false;
        }

        /// <summary>
        /// ステージ画面から遷移モーションを開始した際に行う終了処理
        /// </summary>
        /// <returns></returns>
        protected override Task OnLeaveViewLayer()
        {
            // currentDungeonQuest may be null when the quest type is not a dungeon.
            if (PageModel.currentDungeonQuest.Value != null)
            {
                // Clearing the selected section means the next dungeon list build unselects every
                // section icon.
                PageModel.currentDungeonQuest.Value.SelectedSectionId = null;
            }
            // ZoneClear is signalled on every leave, whatever the quest type.
            PageModel.ZoneClear.OnNext(Unit.Default);
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// ステージ一覧の列を作成する
        /// </summary>
        protected void SetIcon()
        {
            // Page-model streams can call SetIcon before OnEnterViewLayer has deployed the panel;
            // those calls are ignored.
            if (listPanel == null)
            {
                return;
            }

            // ステージ一覧を取得して、アイコンを作る
            List<QuestIconBase> icons = new List<QuestIconBase>();
            // Lists are sorted by descending floor number, so the highest floor comes first. A
            // quest type without a case, or a null selection, leaves the icon list empty.
            if (PageModel.SelectedQuestType != null)
            {
                switch (PageModel.SelectedQuestType.Value)
                {
                    case QuestType.NormalQuest:
                        icons = MakeStageIconList(
                            PageModel.currentAreaZone.Value.GetChallengeableStages(PageModel.Difficulty)
                                                   .OrderByDescending(s => s.FloorNumber));
                        break;
                    // Only trial stages pass usePeriod, so only they are filtered or blocked by
                    // their start and end times.
                    case QuestType.TrialQuest:
                        icons = MakeStageIconList(
                            ServerProvider.Model.Quest.GetEventStages(PageModel.currentEventQuest.Value.EventQuestId)
                                                   .OrderByDescending(s => s.FloorNumber), true);
                        break;
                    case QuestType.DayOfWeekQuest:
                        icons = MakeStageIconList(
                            ServerProvider.Model.Quest.GetDayOfWeekStages(PageModel.currentDayOfWeekQuest.Value
                                                                               .DayOfWeekQuestId)
                                                   .OrderByDescending(s => s.FloorNumber));
                        break;
                    case QuestType.DungeonQuest:
                        icons = MakeDungeonStageIconList();
                        break;
                    case QuestType.ReprintRegularQuest:
                        icons = MakeReprintRegularStageIconList();
                        break;
                }
            }
            listPanel.GetHeader<ListTitle>().Text = "ステージ";
            listPanel.AddIcon(icons);

            // The difficulty header is refreshed after every rebuild so that it matches the
            // current page-model difficulty.
            SetDifficulty(PageModel.Difficulty);
        }

        /// <summary>
        /// 難易度選択ボタンの表示状態を設定する
        /// </summary>
        /// <param name="difficulty">難易度</param>
        private void SetDifficulty(StageDifficulty difficulty)
        {
            ListTitle header = listPanel?.GetHeader<ListTitle>();
            if (header == null)
            {
                return;
            }

            // The difficulty button is shown only for normal quests whose current zone is
            // challengeable at Hell difficulty. Otherwise it is hidden and the header is forced to
            // Normal, whatever difficulty was passed in.
            if (PageModel.SelectedQuestType == QuestType.NormalQuest 
                && AreaService.Instance.IsChallengeableZone(PageModel.currentAreaZone.Value.ZoneId, StageDifficulty.Hell))
            {
                header.ShowDifficultyButton(true);
                header.SetDifficulty(difficulty);
            }
            else
            {
                header.ShowDifficultyButton(false);
                header.SetDifficulty(StageDifficulty.Normal);
            }
        }
        
        /// <summary>
        /// ステージ一覧のアイコンを作成する
        /// </summary>
        /// <returns></returns>
        protected List<QuestIconBase> MakeReprintRegularStageIconList()
        {
            var icons = new List<QuestIconBase>();
            // Stages of the current reprint event, with the highest ReprintRegularStageNumber
            // first.
            var stageEntities = ServerProvider.Model.Quest
                                              .GetReprintRegularEventStageListByEventId(PageModel
                                                      .currentReprintRegularEvent.Value.Id)
                                              .OrderByDescending(s => s.ReprintRegularStageNumber)
                                              .ToList();
            var stageIconPrefab = QuestComponentPrefabCache.Instance.StageIcon;
            
            if (stageEntities != null && stageEntities.Any())
            {
                // The best power across all squads is passed to every icon; this builder applies
                // no per-stage squad limit.
                var limitPower = ServerProvider.Model.Party.GetMaxTotalPowerInAllSquads();
                foreach (var stage in stageEntities)
                {
                    var stageIcon = UnityEngine.Object.Instantiate(stageIconPrefab);
                    stageIcon.SetStage(stage, limitPower);
                    
                    // Reprint stages go straight to the friend selection layer rather than to the
                    // options layers.
                    stageIcon.IconButton.OnClick(_ =>
                    {
                        PageModel.questType.Value = stage.QuestType;
                        PageModel.currentStage.Value = stage;
                        SceneModel.View.LayerFlag = ViewLayerFlagName.QuestFriend;
                    });
                    
                    // The handler is async, so exceptions from the dialog are caught here and
                    // passed to the exception handler instead of escaping the click.
                    stageIcon.InformationOffButton.OnClick(async _ =>
                    {
                        try
                        {
                            await StageInfoDialog.ShowDialog(new StageInfoDialog.DialogParameter(stage), this);
                        }
                        catch (Exception e)
                        {
                            ExceptionHandler.Instance.Handle(e);
                        }
                    });
                    
                    // Both information buttons are always shown for reprint stages.
                    stageIcon.InformationOffButton.gameObject.SetActive(true);
                    stageIcon.InformationOnButton.gameObject.SetActive(true);
                    icons.Add(stageIcon);
                }
            }
            return icons;
        }

        /// <summary>
        /// ステージ一覧のアイコンを作成する
        /// </summary>
        /// <param name="stageList">ステージ一覧</param>
        /// <param name="usePeriod">出現条件を使用するかどうか</param>
        /// <returns></returns>
        protected List<QuestIconBase> MakeStageIconList(IEnumerable<QuestStageEntity> stageList, bool usePeriod = false)
        {
            var icons = new List<QuestIconBase>();
            var stageIconPrefab = QuestComponentPrefabCache.Instance.StageIcon;
            
            // A null or empty list yields an empty icon list without reading the server model.
            if (stageList != null && stageList.Any())
            {
                var limitPower = ServerProvider.Model.Party.GetMaxTotalPowerInAllSquads();
                // Fetched once before the loop and captured by every dungeon click handler, so the
                // check reflects the state at the time the list was built.
                var currentDungeon = ServerProvider.Model.Dungeon.GetCurrentDungeonStage();
                // The first stage decides the mode for the whole list, so every icon is handled
                // either as a dungeon icon or as a non-dungeon icon.
                bool isDungeonList = stageList.First().QuestType == QuestType.DungeonQuest;
                var serverTime = ServerProvider.Model.Time.NowOnServer;
                foreach (var stage in stageList)
                {
                    // Stages limited to fewer than 5 squads get the best power over that many
                    // squads; for example, LimitedSquadCount 3 calls
                    // GetMaxTotalPowerInSpecifiedSquads(3). A count of 5 or more uses the
                    // all-squad value.
                    var limit = stage.LimitedSquadCount < 5
                        ? ServerProvider.Model.Party.GetMaxTotalPowerInSpecifiedSquads(stage.LimitedSquadCount)
                        : limitPower;

                    bool blockIcon = false;
                    // With usePeriod, a stage past EndAt is dropped. A stage before StartAt gets a
                    // blocker, or is dropped entirely when HiddenFlag is 1.
                    if (usePeriod)
                    {
                        if (serverTime > stage.EndAt)
                        {
                            continue;
                        }
                        if (serverTime < stage.StartAt)
                        {
                            blockIcon = true;
                            if (stage.HiddenFlag == 1)
                            {
                                continue;
                            }
                        }
                    }
                    var stageIcon = UnityEngine.Object.Instantiate(stageIconPrefab);
                    stageIcon.SetStage(stage, limit);
                    if (blockIcon)
                    {
                        // The blocker text shows the start day, hour and minute with two digits
                        // each; a StartAt on the 5th at 09:07 gives 05, 09 and 07.
                        stageIcon.ActiveBlocker(
                            $"{stage.StartAt.Day:D2}日{stage.StartAt.Hour:D2}時間{stage.StartAt.Minute:D2}分に挑戦可能となります",
                            false);
                    }
                    // ダンジョンの場合
                    if (isDungeonList)
                    {
                        // A dungeon icon is selected only when the page model has a dungeon quest
                        // whose selected section equals this stage's SectionId.
                        if (PageModel.currentDungeonQuest.Value != null && PageModel.currentDungeonQuest.Value.SelectedSectionId != null
                            && PageModel.currentDungeonQuest.Value.SelectedSectionId == stage.SectionId)
                        {
                            stageIcon.Select();
                        }
                        else
                        {
                            stageIcon.Unselect();
                        }
                        
                        stageIcon.IconButton.OnClick(_ =>
                        {
                            // While a dungeon run is in progress, clicking any section opens the
                            // confirmation dialog instead of going to the party layer.
                            if (currentDungeon != null)
                            {
                                PageModel.ShowDungeonConfirmDialog();
                                return;
                            }

                            PageModel.questType.Value = stage.QuestType;
                            PageModel.currentStage.Value = stage;
                            SceneModel.View.LayerFlag = ViewLayerFlagName.QuestParty;
                        });
                    }
                    else
                    {
                        stageIcon.IconButton.OnClick(_ =>
                        {
                            PageModel.questType.Value = stage.QuestType;
                            PageModel.currentStage.Value = stage;

                            // IsVsNumbers decides between the individual options layer and the
                            // ordinary options layer.
                            SceneModel.View.LayerFlag =
                                QuestService.Instance.IsVsNumbers(stage.QuestType, stage.ParentId)
                                    ? ViewLayerFlagName.QuestIndividualOptions
                                    : ViewLayerFlagName.QuestOptions;
                        });
                        
                        stageIcon.InformationOffButton.OnClick(async _ =>
                        {
                            try
                            {
                                await StageInfoDialog.ShowDialog(new StageInfoDialog.DialogParameter(stage), this);
                            }
                            catch (Exception e)
                            {
                                ExceptionHandler.Instance.Handle(e);
                            }
                        });
                    }
                    // Dungeon icons hide both information buttons, and their information click is
                    // never bound.
                    stageIcon.InformationOffButton.gameObject.SetActive(!isDungeonList);
                    stageIcon.InformationOnButton.gameObject.SetActive(!isDungeonList);
                    icons.Add(stageIcon);
                }
            }
            return icons;
        }

        /// <summary>
        /// ダンジョンのステージ一覧のアイコンを作成する
        /// </summary>
        /// <returns></returns>
        protected List<QuestIconBase> MakeDungeonStageIconList()
        {
            // Without a current dungeon quest there is nothing to list.
            if (PageModel.currentDungeonQuest.Value == null)
            {
                return new List<QuestIconBase>();
            }
            // Sorting by highest section number first makes the first entry the most advanced
            // startable section.
            var stageList =
                PageModel.currentDungeonQuest.Value.GetStartableStages()
                         .OrderByDescending(s => s.SectionNumber)
                         .ToList();

            // 直近の突破済み区画の次の区画の挑戦受付期間が過ぎていない場合
            bool isStartable = false;
            QuestStageEntity lastCleared = stageList.FirstOrDefault();
            QuestStageEntity nextStartable = null;
            // Any() is tested first, so an empty list never passes a null stage to
            // IsSectionLastCleared. When the top section is the last cleared one and a next stage
            // exists, that stage is inserted at the head.
            if (stageList.Any()
                && DungeonService.Instance.IsSectionLastCleared(lastCleared))
            {
                nextStartable = DungeonService.Instance.GetNextStartableStage(lastCleared);
                if (nextStartable != null)
                {
                    isStartable = true;
                    stageList.Insert(0, nextStartable);
                }
            }
            
            // アイコンの作成
            var result = MakeStageIconList(stageList);
            // MakeStageIconList runs without usePeriod, so it skips no stage and the first icon
            // belongs to the inserted next stage; that icon gets a blocker showing its open
            // condition.
            if (isStartable)
            {
                // 挑戦可能な区画の先頭に挑戦可能になる条件を表示する
                ((StageIcon)result.First()).ActiveBlocker(
                    DungeonService.Instance.GetOpenConditionDescription(nextStartable), false);
            }
            return result;
        }
    }
}
