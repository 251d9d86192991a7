/*
 * Drives the battle-map result screen: when the map model reports a clear or an escape, it stores
 * the server's stage result and then, on the win layer flag, plays the window, mission-star and
 * experience animations, lists picked-up items and shows reward dialogs. The Next button steps
 * through a small tab state (summary, item reveal, finished) and then hands off to the
 * friend-request, raid-discovery, retry or quest-select flows, which mostly funnel through
 * ShowNextDialogAsync. stageClearEntity is the result shared by nearly every step, so it must be
 * set before the layer flag changes. One cancellation source lets the buttons skip running
 * animations, and a blocker object stops clicks while the screen is being left.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GeServerAgent.Model;
using GeServerAgent.Security;
using GeServerAgent.Model.Entity;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Area;
using GeServerAgent.Model.Entity.ViewModel.Battle;
using GeServerAgent.Model.Entity.ViewModel.Friend;
using GeServerAgent.Model.Entity.ViewModel.Home;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Model.Entity.ViewModel.Resource;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Service.Internal.Context;
using ServerProvider = GeServerAgent.ServerProvider;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Config;
using Gemini.Resource.Sound;
using Gemini.Resource;
using Gemini.UI.Anim;

namespace Gemini
{
    public class BattleMapClearBinder : DeployerBinder
    {
        /// <summary>
        /// Indexed the same way as the stage's mission statuses: star i is only shown when mission
        /// i is cleared, so there is one star per mission slot.
        /// </summary>
        [SerializeField]
        private GameObject[] missionStars = new GameObject[3];

        [SerializeField]
        private Text[] missionTexts = new Text[3];

        [SerializeField]
        private Button nextButton;

        [SerializeField]
        private Button backNextButton;

        [SerializeField]
        private Button retryButton;

        [SerializeField]
        private Image character;

        [SerializeField]
        private GameObject result;

        [SerializeField]
        private GameObject resultItemList;

        [SerializeField]
        private RectTransform unitLayout;

        [SerializeField]
        private BattleMapClearUnitPanel unitPanelPrefab;

        [SerializeField]
        private CommonNumberToggleGroup toggleGroup;

        [SerializeField]
        private UnitRarityIconSet rarityIconSet;

        [SerializeField]
        private MaterialRarityIconSet materialRarityIconSet;

        [SerializeField]
        private AccessoryRarityIconSet accessoryRarityIconSet;

        [SerializeField]
        private ScrollRect itemScroll;

        [SerializeField]
        private BattleMapClearItemIcon itemIcon;

        /// <summary>
        /// Maps each treasure type to the animation prefab passed to the matching item icon;
        /// FindIconAnimation yields null for a type with no entry.
        /// </summary>
        [SerializeField]
        private List<IconAnimation> iconAnimations;

        [SerializeField]
        private GameObject rewardPanelPrefab;

        [SerializeField]
        private BattleMapStaminaRecoverPanel staminaRecoverPanel;

        [SerializeField]
        private CanvasGroup leftWindow;

        [SerializeField]
        private CanvasGroup rightWindow;

        [SerializeField]
        private Text stageNameText;

        [SerializeField]
        private Slider expSlider;

        [SerializeField]
        private Text goldText;

        [SerializeField]
        private Text expText;

        [SerializeField]
        private Text levelText;

        [SerializeField]
        private GameObject levelUpImage;

        [SerializeField]
        private BattleMapLvUpContent lvUpContentPrefab;

        [SerializeField]
        private BattleMapRetryDialogContent retryDialogContentPrefab;

        [SerializeField]
        private ItemSimpleDetailContent itemSimpleDetailContentPrefab;


        /// <summary>
        /// Six panels are created once in BindForMap, matching the six slots given to the toggle
        /// group.
        /// </summary>
        private BattleMapClearUnitPanel[] unitPanels;

        /// <summary>
        /// Filled by SetItemList in drop order; ShowItemIcons reveals the icons in this order, and
        /// a non-empty list is what lets the Next button enter the item-reveal tab.
        /// </summary>
        private List<BattleMapClearItemIcon> itemIconList = new List<BattleMapClearItemIcon>();

        /// <summary>
        /// The server's result for this stage, set by the Clear handler (via StageClear) or the
        /// Escape handler, and read by the result animations, reward dialog, notifications and raid
        /// flow.
        /// </summary>
        private StageClearEntity stageClearEntity;

        /// <summary>
        /// Only computed for Basic quests in StageClear; it is passed to the raid dialog and to the
        /// quest-select load so the new zone can be reflected there.
        /// </summary>
        private bool isAppearNewZone;

        [SerializeField]
        private RaidDiscoverDialog raidDiscoverDialog;

        private RaidDiscoverDialog _raidDiscoverDialog;

        /// <summary>
        /// Makes the friend-request dialog a one-time step; the second time through it goes
        /// straight to ShowNextDialogAsync.
        /// </summary>
        private bool isDoneFriendRequest;

        /// <summary>
        /// Set once the raid dialog has closed, so ShowNextDialogAsync offers the raid only once
        /// per result screen.
        /// </summary>
        private bool isDoneRaidDiscoverDialog;

        private UniRx.CompositeDisposable RaidDisposables = new UniRx.CompositeDisposable();

        [SerializeField]
        private GameObject blocker;

        /// <summary>
        /// Lazily created by the CancellationToken property and cancelled by TokenCancel;
        /// animations that received its token end early and snap to their final state.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        [SerializeField]
        private FriendRequestDialog friendRequestDialogPrefab;

        private FriendRequestDialog _friendRequestDialog;

        /// <summary>
        /// Holds the pending stand-image load so a new unit-group selection can dispose the
        /// previous subscription before starting another.
        /// </summary>
        private IDisposable loadUnitStandImageDisposable;

        [Serializable]
        private class IconAnimation
        {
            public BattleMapTreasureType treasureType;
            public GameObject prefab;
        }

        /// <summary>
        /// Returns the first prefab whose treasureType equals t, or null when iconAnimations has no
        /// such entry.
        /// </summary>
        private GameObject FindIconAnimation(BattleMapTreasureType t)
        {
            return iconAnimations
                .FirstOrDefault(i => i.treasureType == t)?
                .prefab;
        }

        /// <summary>
        /// Write-only switch for the click blocker; it does nothing when no blocker is assigned.
        /// </summary>
        private bool BlockClickEvent
        {
            set
            {
                if (null != blocker)
                {
                    blocker.gameObject.SetActive(value);
                }
            }
        }

        /// <summary>
        /// Returns the current token, replacing the source first when none exists or the old one
        /// was already cancelled, so a cancel only affects work that took the token before it;
        /// callers asking afterwards get a fresh, uncancelled token.
        /// </summary>
        private CancellationToken CancellationToken
        {
            get
            {
                if (null == cancellationTokenSource || cancellationTokenSource.IsCancellationRequested)
                {
                    cancellationTokenSource?.Dispose();
                    cancellationTokenSource = new CancellationTokenSource();
                }
                return cancellationTokenSource.Token;
            }
        }

        /// <summary>
        /// Cancels only a live source; the next CancellationToken read then builds a new one.
        /// </summary>
        private void TokenCancel()
        {
            if (null != cancellationTokenSource && !cancellationTokenSource.IsCancellationRequested)
            {
                cancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Decides whether the Retry button is offered: never during the tutorial, an Event quest
        /// only while its parent event is still in the event-quest list, an EndlessFrontier quest
        /// only while CanChallengeWeekQuest allows its parent, and otherwise only for the Basic,
        /// EndlessFrontier, Event and Extra types.
        /// </summary>
        private bool IsRetryableQuest()
        {
            if (TutorialInfo.Instance.IsTutorialActive())
            {
                return false;
            }

            var quest = QuestService.Instance.Context;
            var stage = quest.Stage?.CurrentState?.Entity;
            switch (quest.QuestType)
            {
                case QuestType.Event:
                    if (QuestService.Instance.GetEventQuests().FindIndex(it => it.EventQuestId == stage.ParentId) < 0)
                    {
                        return false;
                    }
                    break;
                case QuestType.EndlessFrontier:
                    if (!QuestService.Instance.CanChallengeWeekQuest(stage.ParentId))
                    {
                        return false;
                    }
                    break;
            }

            // Types not handled in the switch reach this check directly, so any type outside these
            // four returns false.
            return quest.QuestType == QuestType.Basic
                || quest.QuestType == QuestType.EndlessFrontier
                || quest.QuestType == QuestType.Event
                || quest.QuestType == QuestType.Extra;
        }

        public override void Bind (SceneModel model)
        {
            SceneModel = model;
            BindForMap();

            // On screens wider than the default, the left window is scaled and its right edge is
            // pulled in by 200 units.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                leftWindow.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                leftWindow.GetComponent<RectTransform>().offsetMax = new Vector2(-200, 0);
                leftWindow.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
            }
        }

        public void BindForMap ()
        {
            // Both windows start invisible; ShowAnimationOnMap moves them in once the result is
            // displayed.
            leftWindow.alpha = 0.0f;
            rightWindow.alpha = 0.0f;

            var battleMap = SceneModel.FindModel<BattleMapModel>();

            // A clear first records the result with the server and queues notifications, and only
            // then switches the layer flag, so the win-layer handler below finds stageClearEntity
            // filled.
            battleMap.OnState.Where(s => s == BattleMapState.Clear).Subscribe(async _ =>
            {
                try
                {
                    await StageClear();
                    EntryNotificationMessages();

                    SceneModel.View.LayerFlag = ViewLayerFlagName.BattleMapWin;
                }
                catch (Exception ex) { ExceptionHandler.Instance.Handle(ex); }
            }).AddTo(Disposables);

            // An escape takes its result from the dungeon escape call instead of a stage clear and
            // skips the notification step.
            battleMap.OnState.Where(s => s == BattleMapState.Escape).Subscribe(async _ =>
            {
                try
                {
                    stageClearEntity = await ServerProvider.Model.Dungeon.EscapeDungeonStage();

                    SceneModel.View.LayerFlag = ViewLayerFlagName.BattleMapWin;
                }
                catch (Exception ex) { ExceptionHandler.Instance.Handle(ex); }
            }).AddTo(Disposables);

            // Both outcomes turn off floor full-auto regardless of which handler above succeeds.
            battleMap.OnState.Where(s => s == BattleMapState.Clear || s == BattleMapState.Escape).Subscribe(_ =>
            {
                BattleMapService.Instance.FloorFullAuto = false;
            }).AddTo(Disposables);

            // Next-button state shared by the click handler: 0 shows the summary, 1 means item
            // icons are being revealed, 2 means the result pages are finished.
            var tabIndex = 0;
            // The guest squad is read once when binding; a non-null guest is what enables the
            // friend-request step after the item list.
            var guest = FriendService.Instance.CurrentGuestSquad;

            nextButton.OnClick(async _ =>
            {
                try
                {
                    // The first press swaps the summary for the item list and decides whether
                    // Retry is shown.
                    if (0 == tabIndex)
                    {
                        result.SetActive(false);
                        resultItemList.SetActive(true);
                        retryButton.gameObject.SetActive(IsRetryableQuest());
                        if (itemIconList.Count > 0)
                        {
                            tabIndex = 1;

                            // The token is captured before the one-second wait, so a cancel during
                            // the wait makes the reveal use this already-cancelled token and show
                            // all icons at once; if tabIndex is still 1 afterwards, a token from
                            // the property is taken instead.
                            var token = CancellationToken;
                            UniRx.Observable.ReturnUnit().Subscribe(async _2 =>
                            {
                                await TimeNode.UI.Wait(1, token);
                                await ShowItemIcons(tabIndex == 1 ? CancellationToken : token);
                                tabIndex = 2;
                            });
                        }
                        else
                        {
                            tabIndex = 2;
                        }
                    }
                    else if (1 == tabIndex)
                    {
                        // A press while icons are still being revealed cancels the reveal so they
                        // finish immediately.
                        TokenCancel();
                        tabIndex = 2;
                    }
                    else if (2 == tabIndex && null != guest && !QuestService.Instance.Context.IsDungeonQuest)
                    {
                        await ShowFriendRequestDialogAsync();
                    }
                    else
                    {
                        await ShowNextDialogAsync(false);
                    }
                }
                catch (Exception ex) { ExceptionHandler.Instance.Handle(ex); }
            }, Disposables);

            backNextButton.OnClick(_ =>
            {
                // Only skips running animations; it does not advance tabIndex.
                TokenCancel();
            }, Disposables);

            retryButton.OnClick(async _ =>
            {
                try
                {
                    // Running animations are cancelled before the retry flow starts.
                    TokenCancel();
                    await ShowNextDialogAsync(true);
                }
                catch (Exception ex) { ExceptionHandler.Instance.Handle(ex); }
            }, Disposables);

            SceneModel.View.OnLayerFlag.Where(f => f == ViewLayerFlagName.BattleMapWin).Subscribe(async _ =>
            {
                try
                {
                    // In the tutorial the result screen is skipped entirely and the flag is
                    // restored to true in the other branch.
                    battleMap.IsVisibleResult = !TutorialInfo.Instance.IsTutorialActive();
                    if (battleMap.IsVisibleResult)
                    {
                        // Next stays hidden until the animations and item icons are ready, so the
                        // tab state cannot advance early.
                        nextButton.gameObject.SetActive(false);

                        InitializeForMap();
                        await ShowAnimationOnMap();

                        ShowRewardDialog();

                        SetItemList(stageClearEntity.DropMaterials);
                        SetItemList(stageClearEntity.TreasureBoxItems);
                        SetItemList(stageClearEntity.EnemyDropItems);
                        // Only bonus items carry a label, which turns on the icon's information
                        // display.
                        SetItemList(stageClearEntity.BonusItems, "+獲得");

                        nextButton.gameObject.SetActive(true);
                    }
                    else
                    {
                        battleMap.IsVisibleResult = true;
                        if (TutorialInfo.Instance.IsTutorialActive())
                        {
                            // Declared before assignment so the closure can refer to itself.
                            Func<Task> onLoadPlayScenario = null;

                            onLoadPlayScenario = async () =>
                            {
                                if (null != leftWindow)
                                {
                                    leftWindow.gameObject.SetActive(false);
                                }
                                if (null != rightWindow)
                                {
                                    rightWindow.gameObject.SetActive(false);
                                }

                                await ScenarioPlayerManager.Instance.PlayTutorial(async () =>
                                {
                                    try
                                    {
                                        // Clearing the variable here turns any later call of the
                                        // second callback into a no-op, so the tutorial is
                                        // re-entered only until this callback has run.
                                        onLoadPlayScenario = null;
                                        ScenarioPlayerManager.Instance.ResetScenarioDialog();
                                        await SceneModel.Loader.Load(SceneFlag.Home, true);
                                    }
                                    catch (Exception ex) { ExceptionHandler.Instance.Handle(ex); }
                                }, async () =>
                                {
                                    if (null != onLoadPlayScenario)
                                    {
                                        await onLoadPlayScenario();
                                    }
                                }, false);
                            };
                            await onLoadPlayScenario();
                        }
                        else
                        {
                            // Outside the tutorial, a discovered raid is offered first; if it is
                            // not taken (or there is none) the player returns to quest select.
                            if (!await ShowRaidDiscoverDialogAsync(false))
                            {
                                await GoToQuestSelectAsync();
                            }
                        }
                    }
                }
                catch (Exception ex) { ExceptionHandler.Instance.Handle(ex); }
            }).AddTo(Disposables);

            // Creates six unit panels under unitLayout when binding.
            unitPanels = Enumerable.Range(0, 6).Select(i => Instantiate<BattleMapClearUnitPanel>(unitPanelPrefab, unitLayout)).ToArray();
            // The item list is shown just long enough to set its scrollbar to 1 (the top), then
            // hidden until the first Next press.
            resultItemList.SetActive(true);
            itemScroll.verticalScrollbar.value = 1.0f;
            resultItemList.SetActive(false);
        }

        /// <summary>
        /// Adds one icon per item to the scroll content, ordered by AcquisitionType; an empty label
        /// leaves the information display off. Each icon opens an item detail dialog when selected.
        /// </summary>
        private void SetItemList(List<PickedUpItemEntity> items, string label = "")
        {
            var battleMap = SceneModel.FindModel<BattleMapModel>();

            foreach (var item in items.OrderBy(i => i.AcquisitionType))
            {
                BattleMapClearItemIcon icon = Instantiate(itemIcon, itemScroll.content);
                icon.Initialize(battleMap, item, FindIconAnimation(item.AcquisitionType), _item =>
                {
                    SceneModel.View.ShowMessageDialog("アイテム詳細", itemSimpleDetailContentPrefab.gameObject, () => {}, (p, close) =>
                    {
                        p.GetComponent<ItemSimpleDetailContent>().Show(_item, false);
                    });
                });
                var isPasted = !string.IsNullOrEmpty(label);
                icon.ShowInfomation(isPasted, label);
                itemIconList.Add(icon);
            }
        }

        /// <summary>
        /// Saves the battle settings and calls the server to clear the stage. For Basic quests it
        /// compares the first challengeable stage of the latest zone before and after the call; a
        /// different stage or zone sets isAppearNewZone.
        /// </summary>
        private async Task StageClear()
        {
            var battleMap = SceneModel.FindModel<BattleMapModel>();

            battleMap.SaveBattleSettings();

            var questStage = QuestService.Instance.Context.Stage.CurrentState.Entity;
            if (questStage.QuestType == QuestType.Basic)
            {
                var beforeLatestZone = AreaService.Instance.GetLatestZone(questStage.Difficulty);
                // Read before ClearStage so the server call's effect on the area data can be seen
                // by the comparison below.
                var beforeLatestStage = beforeLatestZone.GetChallengeableStages(questStage.Difficulty).FirstOrDefault();
                stageClearEntity = await ServerProvider.Model.CommonQuest.ClearStage();

                var afterLatestZone = AreaService.Instance.GetLatestZone(questStage.Difficulty);
                var afterLatestStage = afterLatestZone.GetChallengeableStages(questStage.Difficulty).FirstOrDefault();
                isAppearNewZone = beforeLatestStage.StageId != afterLatestStage.StageId
                    || !(beforeLatestZone.ZoneId == afterLatestZone.ZoneId);
            }
            else
            {
                stageClearEntity = await ServerProvider.Model.CommonQuest.ClearStage();
            }
        }

        /// <summary>
        /// Hides both windows, plays the RaidClear tutorial step, saves tutorial progress and loads
        /// Home. Being async void, its exceptions are routed to the exception handler here.
        /// </summary>
        public async void PlayTutorial()
        {
            try
            {
                if (null != leftWindow)
                {
                    leftWindow.gameObject.SetActive(false);
                }
                if (null != rightWindow)
                {
                    rightWindow.gameObject.SetActive(false);
                }

                await TryPlayTutorial(UiSceneType.RaidClear, TutorialTimingType.DefaultEvent);
                await TutorialInfo.Instance.SaveTutorial();

                var flag = SceneFlag.Home;
                var tutorial = TutorialInfo.Instance.GetNextTutorial();
                if (null != tutorial)
                {
                    // Every scene type of the next tutorial currently maps to Home through the
                    // default case.
                    switch (tutorial.UiSceneType)
                    {
                    default:
                        flag = SceneFlag.Home;
                        break;
                    }
                }

                await SceneModel.Loader.Load(flag, true);
            }
            catch (Exception ex) { ExceptionHandler.Instance.Handle(ex); }
        }

        /// <summary>
        /// Returns a 4-second blink cycle: at t=0 the value is 1, fading to 0 by t=0.25 as
        /// (cos(4πt)+1)/2 falls; it stays 0 until t=2, rises back to 1 by t=2.25 (cos goes from cos
        /// 9π=-1 to cos 10π=1), then holds 1 until the cycle restarts.
        /// </summary>
        public float BlinkAlpha()
        {
            var t = TimeNode.UI.Time % 4.0f;
            return t < 0.25f ? (Mathf.Cos(4 * t * Mathf.PI) + 1.0f) * 0.5f
                : t < 2.0f ? 0
                : t < 2.25f ? (Mathf.Cos((4 * t + 1) * Mathf.PI) + 1.0f) * 0.5f
                : 1;
        }

        /// <summary>
        /// Shows the stand image of the chosen group's leader; unitGroupIndex is the toggle index
        /// and is used directly into map.UnitGroups.
        /// </summary>
        public void SetUnitGroup(BattleMapModel map, int unitGroupIndex)
        {
            var unitGroup = map.UnitGroups[unitGroupIndex];
            LoadUnitStandImage((long)unitGroup.Leader.UnitId, unitGroup.Leader.VariationNumber);
        }

        /// <summary>
        /// Fades the character out, loads the sprite, and only when one is returned fades it back
        /// in with the pivot from the unit's view setting, a zeroed anchored position and native
        /// size. A null sprite leaves the image faded out.
        /// </summary>
        private void LoadUnitStandImage(long unitId, int variationNo)
        {
            loadUnitStandImageDisposable?.Dispose();
            loadUnitStandImageDisposable = UniRx.Observable.ReturnUnit().Subscribe(async _ =>
            {
                character.CrossFadeAlpha(0, 0.25f, true);

                var sprite = await UnitStandImageSetting.CreateInstance(unitId, variationNo).Load(true);
                if (null == sprite)
                {
                    return;
                }
                var setting = ServerProvider.Model.Resource.GetUnitResourceViewSetting(unitId, variationNo);

                character.CrossFadeAlpha(1, 0.25f, true);
                character.sprite = sprite;
                character.rectTransform.pivot = ImageUtilityConfig.GetImagePivot(setting, sprite, isAnotherOffset: true);
                character.rectTransform.anchoredPosition = Vector2.zero;
                character.SetNativeSize();
            }).AddTo(Disposables);
        }

        /// <summary>
        /// Runs the friend-request step once. For a FriendLeader guest it fetches approved friends;
        /// with ten or more of them, or the guest already among them, it moves on, otherwise it
        /// opens the dialog, which calls ShowNextDialogAsync when the player is done.
        /// </summary>
        private async Task ShowFriendRequestDialogAsync()
        {
            if (isDoneFriendRequest)
            {
                await ShowNextDialogAsync(false);
            }
            else
            {
                isDoneFriendRequest = true;

                var battleMap = SceneModel.FindModel<BattleMapModel>();

                var guest = FriendService.Instance.CurrentGuestSquad;
                if (null != guest &&
                    guest.GuestSquadType == GuestSquadType.FriendLeader)
                {
                    var friends = await FriendService.Instance.GetFriends(FriendRequestStatusType.Approve);
                    if (10 <= friends.Count || friends.Any(r => r.FriendId == guest.FriendId))
                    {
                        await ShowNextDialogAsync(false);
                    }
                    else
                    {
                        // The dialog is deployed only if none exists yet, so repeated presses do
                        // not stack dialogs.
                        if (_friendRequestDialog == null)
                        {
                            _friendRequestDialog = await DialogComponentBase<FriendRequestDialog.ShowParameterType>.DeployAsDialog(friendRequestDialogPrefab, this, null, null);
                            _friendRequestDialog.Show(new FriendRequestDialog.ShowParameterType
                            {
                                guest = guest,
                                EndQuestProcessing = ShowNextDialogAsync
                            });
                        }
                    }
                }
                else
                {
                    await ShowNextDialogAsync(false);
                }
            }
        }

        /// <summary>
        /// Slides both windows in (left from +200, right from -200 on x, 0.5 s each, one after the
        /// other), then plays the mission stars and the experience bar, each with a token from the
        /// shared source so a button press can skip them, and waits one second.
        /// </summary>
        private async Task ShowAnimationOnMap()
        {
            leftWindow.alpha = 0.0f;
            rightWindow.alpha = 0.0f;

            await leftWindow.Anim().MoveIn(new Vector2(200, 0), 0.5f, CurveUtil.Easing.QuintEaseOut);
            await rightWindow.Anim().MoveIn(new Vector2(-200, 0), 0.5f, CurveUtil.Easing.QuintEaseOut);

            await ShowMissionStarAnimations(CancellationToken);

            await ShowExpSliderAnimation(CancellationToken);

            await TimeNode.UI.Wait(1.0f);
        }

        /// <summary>
        /// For each cleared mission, shows its star, waits 0.21 s, plays a sound and shakes the
        /// left window. When the token is cancelled the waits are skipped, the star animator is
        /// jumped to the end of its clip and the window is put back at the position read before the
        /// shake.
        /// </summary>
        private IEnumerator ShowMissionStarAnimations(CancellationToken token)
        {
            var questEntity = ServerProvider.Model.Quest.Context.Stage.CurrentState.Entity;
            for (var i = 0; i < questEntity.StageMissionStatuses.Count; i++)
            {
                if (!questEntity.StageMissionStatuses[i].IsCleared)
                {
                    continue;
                }

                var star = missionStars[i];
                star.gameObject.SetActive(true);

                if (!token.IsCancellationRequested)
                {
                    yield return TimeNode.UI.Wait(0.21f, token);
                }

                var windowTransform = leftWindow.GetComponent<RectTransform>();
                // Saved before the shake so a cancelled shake does not leave the window displaced.
                var windowPos = windowTransform.anchoredPosition;
                if (!token.IsCancellationRequested)
                {
                    AudioManager.Instance.PlaySe("se_505");
                    yield return leftWindow.Anim().Quake(new Vector2(10, 0), 3, 0.05f).ToYieldInstruction(token);
                }

                if (token.IsCancellationRequested)
                {
                    star.GetComponent<Animator>().Play("result_star", 0, 1.0f);
                    windowTransform.anchoredPosition = windowPos;
                }

                // Particles are played only when enabled in the options, whether or not the
                // animation was skipped.
                if (OptionService.Instance.OptionData.IsEnabledParticleSystem)
                {
                    star.GetComponentInChildren<ParticleSystem>().Play();
                }
            }
        }

        /// <summary>
        /// Animates the experience gain over 1.25 s with a linear curve. Each step puts past = t ×
        /// AcquisitionExp on the bar; e.g. with 80 exp at t=0.25, past is 20, the text reads +60
        /// and the bar shows CurrentExp+20. Every time the bar crosses into a higher level the
        /// level-up icon is restarted.
        /// </summary>
        private IEnumerator ShowExpSliderAnimation(CancellationToken token)
        {
            if (null == stageClearEntity)
            {
                yield break;
            }

            var level = stageClearEntity.CurrentLevel;

            yield return CoroutineUtil.Move((t) =>
            {

                var past = t * stageClearEntity.AcquisitionExp;
                expText.text = string.Format("+{0}", stageClearEntity.AcquisitionExp - (int)past);
                var nextLevel = SetExpSlider(stageClearEntity.CurrentExp + past);

                if (level < nextLevel)
                {
                    level = nextLevel;
                    ShowLevelUpIcon();
                }

            }, (t) => { return t; }, 1.25f, () => TimeNode.UI.Delta, token);

            // On cancel the bar jumps to the final exp and the text to +0, still raising the
            // level-up icon if a level was passed but not yet shown.
            if (token.IsCancellationRequested)
            {
                expText.text = "+0";
                var nextLevel = SetExpSlider(stageClearEntity.CurrentExp + stageClearEntity.AcquisitionExp);
                if (level < nextLevel)
                {
                    level = nextLevel;
                    ShowLevelUpIcon();
                }
            }
            else
            {
                yield return TimeNode.UI.Wait(0.5f, token);
            }

            // A level above the starting one opens the level-up dialog comparing old level and
            // stamina with the cached home status, and the coroutine waits until that dialog is
            // closed.
            if (level > stageClearEntity.CurrentLevel)
            {
                var closed = false;

                SceneModel.View.ShowMessageDialog("レベルアップ", lvUpContentPrefab.gameObject, () => {closed = true;}, (o, close) =>
                {
                    var status = ServerProvider.Model.Home.GetCachedHomeStatusParameter();
                    o.GetComponent<BattleMapLvUpContent>().Initialize(stageClearEntity.CurrentLevel, status.Level, stageClearEntity.CurrentStaminaMax, status.StaminaMax);
                });

                yield return new WaitUntil(() => closed);
            }
        }


        /// <summary>
        /// Deactivating before activating restarts the image's animation even when it is already
        /// visible.
        /// </summary>
        private void ShowLevelUpIcon()
        {
            levelUpImage.gameObject.SetActive(false);
            levelUpImage.gameObject.SetActive(true);
        }

        /// <summary>
        /// Starts every icon's reveal at once with a 0.25 s stagger per index (icon 0 at 0 s, icon
        /// 3 at 0.75 s) and completes when all have finished.
        /// </summary>
        private IEnumerator ShowItemIcons(CancellationToken token)
        {
            if (itemIconList.Count > 0)
            {
                var delay = 0.25f;
                var observables = itemIconList.Select((p, i) => UniRx.Observable.FromCoroutine(_ => p.ShowItemIcon(delay * i, token)));
                yield return UniRx.Observable.WhenAll(observables).ToYieldInstruction();
            }
        }

        /// <summary>
        /// Fills the three mission labels (hiding those beyond the stage's mission count), sets up
        /// the unit toggles for the non-guest groups, and shows the starting level, stage name, exp
        /// bar, gained exp and gained gold.
        /// </summary>
        private void InitializeForMap()
        {
            var stageEntity = ServerProvider.Model.Quest.Context.Stage.CurrentState.Entity;
            for (var i = 0; i < 3; i++)
            {
                if (i < stageEntity.StageMissionStatuses.Count)
                {
                    missionTexts[i].text = stageEntity.StageMissionStatuses[i].Name;
                }
                else
                {
                    missionTexts[i].gameObject.SetActive(false);
                }
            }

            BattleMapModel map = SceneModel.FindModel<BattleMapModel>();
            toggleGroup.Initialize(map.UnitGroups.Count(ug => !ug.squad.Entity.IsGuest), 6);
            // Each toggle change loads that group's leader image through SetUnitGroup.
            toggleGroup.OnIndexChanged.Subscribe(i => SetUnitGroup(map, i)).AddTo(Disposables);

            levelText.text = string.Format("Lv.{0}", stageClearEntity.CurrentLevel);
            stageNameText.text = stageEntity.StageName;
            SetExpSlider(stageClearEntity.CurrentExp);
            expText.text = string.Format("+{0}", stageClearEntity.AcquisitionExp);
            goldText.text = string.Format("+{0}", stageClearEntity.AcquisitionGold);
        }

        /// <summary>
        /// Sets the level text and bar for an exp total and returns the level. The bar is the
        /// fraction between the required exp of this level and of the next; e.g. values of 100 and
        /// 200 with exp 150 give 0.5. When either value is missing the bar is full; with no result
        /// it returns 0 and changes nothing.
        /// </summary>
        private int SetExpSlider(float exp)
        {
            if (null == stageClearEntity)
            {
                return 0;
            }

            var level = stageClearEntity.GetPlayerLevel((int)exp);
            var crntExp = stageClearEntity.GetRequiredExp(level);
            var nextExp = stageClearEntity.GetRequiredExp(level + 1);

            levelText.text = "Lv." + level;
            if (crntExp.HasValue && nextExp.HasValue)
            {
                expSlider.value = (exp - crntExp.Value) / (nextExp.Value - crntExp.Value);
            }
            else
            {
                expSlider.value = 1;
            }

            return level;
        }

        /// <summary>
        /// Shows the reward dialog when this is a first clear (ClearCount of at most 1, and for
        /// dungeons only on the last floor of the section) or when the stage missions were
        /// completed. An expired item-receive state adds a notice, after the reward dialog closes
        /// or straight away when there is none.
        /// </summary>
        private void ShowRewardDialog()
        {
            BattleMapModel battleMap = SceneModel.FindModel<BattleMapModel>();
            var quest = ServerProvider.Model.Quest.Context;

            var stage = quest.Stage.CurrentState.Entity;

            var firstClear = stage.ClearCount <= 1;
            if (stage.QuestType == QuestType.Dungeon)
            {
                firstClear = firstClear && ServerProvider.Model.Dungeon.IsSectionLastFloor(stage.ParentId, stage.SectionNumber, stage.StageId);
            }

            var missionCompleted = stageClearEntity.HasCompletedStageMissions
            ;

            if (firstClear || missionCompleted)
            {
                SceneModel.View.ShowMessageDialog("congratulations", rewardPanelPrefab, () =>
                {
                    if (stageClearEntity.ItemReceiveState == ItemReceiveState.Expired)
                    {
                        SceneModel.View.ShowMessageDialog("確認", "アイテムの使用期限が過ぎています。");
                    }
                }, (o, close) =>
                {
                    var panel = o.GetComponent<BattleMapRewardPanel>();

                    if (firstClear)
                    {
                        panel.SetClearReward(battleMap.Stage.CurrentState.Entity.ClearRewardId);
                    }

                    if (missionCompleted)
                    {
                        panel.SetMissionReward(battleMap.Stage.CurrentState.Entity.MissionCompletedRewardId);
                    }

                    // Next and back-next are shown once the reward panel is filled in.
                    nextButton.gameObject.SetActive(true);
                    backNextButton.gameObject.SetActive(true);
                });
            }
            else
            {
                if (stageClearEntity.ItemReceiveState == ItemReceiveState.Expired)
                {
                    SceneModel.View.ShowMessageDialog("確認", "アイテムの使用期限が過ぎています。");
                }
            }
        }

        /// <summary>
        /// Central exit for the result screen. During the tutorial it defers to PlayTutorial;
        /// otherwise it blocks clicks, then offers an unseen raid first, then the retry flow, and
        /// finally quest select. Clicks are unblocked only on the paths that stay on this screen.
        /// </summary>
        private async Task ShowNextDialogAsync(bool retry)
        {
            if (TutorialInfo.Instance.IsTutorialActive())
            {
                PlayTutorial();
                return;
            }

            // ぬるぬるアニメ再生中のリザルト所持に関する報告が多発したため
            // ダイアログを押せないように制御 9/10
            BlockClickEvent = true;

            if (stageClearEntity?.DiscoverRaid != null
            && !isDoneRaidDiscoverDialog)
            {
                // Accepting the raid leaves for the raid quest; declining unblocks clicks and
                // returns, so the next press continues past the raid step.
                if (await ShowRaidDiscoverDialogAsync(retry))
                {
                    await GoToRaidQuestAsync();
                }
                else
                {
                    BlockClickEvent = false;
                }
                return;
            }

            if (retry)
            {
                var isContinue = await ShowRetryDialogAsync();
                switch (isContinue)
                {
                    // Success means the scene is already being left (retry reload or shop), so
                    // clicks stay blocked.
                    case QuestStartState.Success:
                        return;
                    case QuestStartState.NotChallengeable:
                        SceneModel.View.ShowMessageDialog("日付変更", "日付が変わりました。", async () =>
                        {
                            await GoToQuestSelectAsync(true);
                        });
                        break;
                    default:
                        break;
                }

                BlockClickEvent = false;
                return;
            }

            await GoToQuestSelectAsync();
        }

        /// <summary>
        /// Deploys the raid dialog for the discovered raid and waits until it closes, returning
        /// whether the player chose to go to the raid. Closing is reported 200 ms after the
        /// fade-out starts. Returns false at once when no raid was found.
        /// </summary>
        private async Task<bool> ShowRaidDiscoverDialogAsync(bool retry)
        {
            if (stageClearEntity?.DiscoverRaid != null)
            {
                var closed = false;
                var goToRaid = false;

                _raidDiscoverDialog = await DialogComponentBase<RaidDiscoverDialog.ShowParameter>.DeployAsDialog(raidDiscoverDialog, this, null, null);
                var paramater = new RaidDiscoverDialog.ShowParameter(stageClearEntity.DiscoverRaid);
                paramater.IsAppearNewZone = isAppearNewZone;
                paramater.CloseCallback = b =>
                {
                    goToRaid = b;
                    if (_raidDiscoverDialog != null)
                    {
                        _raidDiscoverDialog?.FadeOut();
                        UniRx.Observable.ReturnUnit().Delay(TimeSpan.FromMilliseconds(200)).Subscribe(_ =>
                        {
                            closed = true;
                        });
                    }
                };
                _raidDiscoverDialog.Show(paramater);

                await new WaitUntil(() => closed);
                // Set after any close, so the raid is never offered again on this screen.
                isDoneRaidDiscoverDialog = true;

                return goToRaid;
            }
            return false;
        }

        /// <summary>
        /// Runs the retry checks: stamina must be recoverable via the recovery panel (choosing the
        /// shop leaves the scene and counts as Success), then key items may be spent for
        /// day-of-week or event stages, then a confirm dialog chooses whether to use a meal.
        /// NotChallengeable is returned only for an EndlessFrontier quest that is closed today and
        /// cannot be opened with an item.
        /// </summary>
        private async Task<QuestStartState> ShowRetryDialogAsync()
        {
            var quest = QuestService.Instance.Context;

            if (quest.QuestType == QuestType.Basic
                || quest.QuestType == QuestType.EndlessFrontier
                || quest.QuestType == QuestType.Event
                || quest.QuestType == QuestType.Extra)
            {
                var requiredStamina = ServerProvider.Model.Quest.GetCurenntRequiredStamina(quest.Stage.CurrentState.Entity);

                var goToShop = false;
                if (!await BattleMapStaminaRecoverPanel.ShowAsync(SceneModel, RecoveryItemType.Stamina, staminaRecoverPanel, () =>
                {
                    goToShop = true;
                }, requiredStamina))
                {
                    if (goToShop)
                    {
                        await GoToShopAsync();
                        return QuestStartState.Success;
                    }
                    return QuestStartState.Fail;
                }

                // Stays true when no key item is needed; it is replaced by the key-item result
                // when one is.
                var dialogDisplayed = true;
                var questModel = SceneModel.FindModel<QuestModel>();
                switch (quest.QuestType)
                {
                    case QuestType.EndlessFrontier:
                        {
                            var dayOfWeekQuest = questModel.currentDayOfWeekQuest.Value;

                            if (!dayOfWeekQuest.IsChallengeableNow)
                            {
                                if (QuestService.Instance.IsChallengeableByUseItemDayOfWeek(dayOfWeekQuest.DayOfWeekQuestId))
                                {
                                    var openItem = dayOfWeekQuest.QuestOpenItems.First();
                                    dialogDisplayed = await questModel.UseKeyItemAsync(openItem.Quantity, true, openItem.Name);
                                }
                                else
                                {
                                    return QuestStartState.NotChallengeable;
                                }
                            }
                            else
                            {
                                dialogDisplayed = true;
                            }
                            break;
                        }
                    case QuestType.Event:
                    case QuestType.Extra:
                        {
                            var stage = questModel.currentStage.Value;

                            if (QuestService.Instance.IsChallengeableByUseItemEventStage(stage.StageId))
                            {
                                var onceBetNum = QuestService.Instance.GetEventQuestOpenItemNum(stage.StageId).FirstOrDefault();
                                var openItem = stage.QuestOpenItems.First();
                                dialogDisplayed = await questModel.UseKeyItemAsync(openItem.Quantity, false, openItem.Name, onceBetNum);
                            }
                            break;
                        }
                }

                if (dialogDisplayed)
                {
                    var currentStamina = PlayerService.Instance.GetStamina();
                    if (currentStamina >= requiredStamina)
                    {
                        var retry = QuestService.Instance.Context.Retry;
                        var retryMeal = GetRetryMeal();
                        // Meal use defaults to on when there is no retry context, otherwise it
                        // follows the previous choice.
                        var useMeal = null == retry || retry.useMeal;
                        if (await SceneModel.View.ShowConfirmDialogAsync("クエスト再挑戦", retryDialogContentPrefab.gameObject, (obj, x, y) =>
                        {
                            obj.GetComponent<BattleMapRetryDialogContent>()
                            .Initialize(currentStamina, requiredStamina, null != retryMeal, useMeal, b =>
                            {
                                useMeal = b;
                            });
                        }))
                        {
                            return await RetryQuestAsync(useMeal);
                        }
                        else
                        {
                            // Declining the retry drops the current guest squad from the friend
                            // squads.
                            FriendService.Instance.RemoveFriendSquads(FriendService.Instance.CurrentGuestSquad);
                        }
                    }
                }
            }

            return QuestStartState.Fail;
        }

        /// <summary>
        /// Starts the same stage again with the same party number and guest, passing the retry meal
        /// only when chosen, and reloads the scene on success.
        /// </summary>
        private async Task<QuestStartState> RetryQuestAsync(bool useMeal)
        {
            var quest = QuestService.Instance.Context;
            var stage = quest.Stage.CurrentState.Entity;
            var param = FriendService.Instance.CurrentGuestSquad;
            var result = await QuestService.Instance.StartBasicQuest(stage, quest.PartyNo.Value, true, param, useMeal ? GetRetryMeal() : null);
            if (result == QuestStartState.Success)
            {
                await SceneModel.Loader.ReLoad();
            }
            return result;
        }

        /// <summary>
        /// Takes the retry context's meal if there is one, otherwise the last used meal, and
        /// returns null when that meal is missing or its quantity is zero or less.
        /// </summary>
        private MealEntity GetRetryMeal()
        {
            var retry = QuestService.Instance.Context.Retry;
            var retryMeal = null != retry ? retry.meal : ItemService.Instance.GetLastMeal();

            if (null == retryMeal || 0 >= retryMeal.Item.Quantity)
            {
                return null;
            }
            return retryMeal;
        }

        /// <summary>
        /// Selects the discovered raid in the quest model, opens the quest scene on raid point
        /// selection, and refreshes home parameters first.
        /// </summary>
        private async Task GoToRaidQuestAsync()
        {
            var model = SceneModel.FindModel<QuestModel>();
            model.currentRaidQuest.Value = stageClearEntity.DiscoverRaid;
            model.InitialQuestType = QuestType.Raid;

            await SceneModel.FindModel<HomeModel>().ReloadParameterAsync();
            await SceneModel.Loader.Load(
                    SceneModel,
                    SceneFlag.Quest,
                    ViewLayerFlagName.RaidPointSelect,
                    true);
        }

        private async Task GoToQuestSelectAsync(bool is_reset = false)
        {
            // ホームの情報を最新に
            await SceneModel.FindModel<HomeModel>().ReloadParameterAsync();

            // The battle-map camera is paused before leaving. A reset goes to Home; otherwise the
            // quest list for the current quest type opens with isAppearNewZone.
            SceneModel.FindModel<BattleMapModel>().Camera.Paused = true;
            if (is_reset)
                await SceneModel.Loader.LoadAsync(SceneModel, DestinationPageType.Home);
            else
                await SceneModel.Loader.LoadQuestAsync(SceneModel, QuestService.Instance.Context.QuestType, isAppearNewZone);
        }

        private async Task GoToShopAsync()
        {
            await SceneModel.Loader.LoadShopAsync(SceneModel, ShopTabType.Stone, ExchangeType.ExchangeEvent);
        }

        /// <summary>
        /// Queues notification messages on the quest model: stage-clear messages on a first clear
        /// (which also sets IsReleseQuest), and level-up messages for each level gained; e.g. going
        /// from level 5 to 7 adds the messages for 6 and 7.
        /// </summary>
        private void EntryNotificationMessages ()
        {
            if (null == stageClearEntity)
            {
                return;
            }

            var stage = QuestService.Instance.Context.Stage.CurrentState.Entity;
            var model = SceneModel.FindModel<QuestModel>();

            // ステージクリア
            if (stage.ClearCount <= 1)
            {
                var msgs = PlayerService.Instance.GetNotificationMessagesForOnStageClear(stage.QuestType, stage.StageId);
                foreach (var msg in msgs)
                {
                    model.NotificationMessages.Add(msg);
                }
                model.IsReleseQuest = true;
            }

            // レベルアップ
            for (var level = stageClearEntity.CurrentLevel + 1; level <= stageClearEntity.NewPlayerLevel; level++)
            {
                var msgs = PlayerService.Instance.GetNotificationMessagesOnLevelUp(level);
                foreach (var msg in msgs)
                {
                    model.NotificationMessages.Add(msg);
                }
            }
        }

        /// <summary>
        /// Undeploys any raid dialog still open before the base unbind, then disposes the raid
        /// subscriptions.
        /// </summary>
        public override void Unbind()
        {
            if (_raidDiscoverDialog != null)
            {
                _raidDiscoverDialog.Undeploy(false);
                _raidDiscoverDialog = null;
            }
            base.Unbind();
            RaidDisposables.Dispose();
        }
    }
}
