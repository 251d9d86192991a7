/*
 * Drives the quest page UI. Start lays out the schedule and item panels for wide screens and picks
 * the regular or campaign schedule image by server time. PageBind then links layer changes and
 * page-model streams to the return area, schedule, quest-open item panel and raid item.
 * OnEnterPage deploys the quest menu once, seeds the model from InitialQuestType, and runs
 * dialogs, the tutorial and notifications in sequence. Menu buttons and the model's NextType
 * stream all go through ChangeLayer, which updates the model's three quest-type fields, swaps the
 * background, records history and refreshes the tutorial and raid state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Gemini;
using Gemini.Resource.Cache;
using static Gemini.Raid.RaidEvent;
using static GeServerAgent.ServerProvider;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using Debug = UnityEngine.Debug;

namespace Gemini.Quest
{
    /// <summary>
    /// PageModel, SceneModel and Preloader are not declared here and are reached through the
    /// generic base class bound to QuestModel and QuestPagePreloader.
    /// </summary>
    public class QuestPageBinder : PageBinderBase<QuestModel, QuestPagePreloader>
    {
        /// <summary>
        /// Assigned by DeployMenu only after its await finishes, so it stays null until then;
        /// RaidInfoUpdateAsync and the raid-icon subscription dereference it without a check.
        /// </summary>
        private QuestMenu questMenu;
        /// <summary>
        /// Starts as Quest and is overwritten by PlayTutorialUiScene(QuestType) before each
        /// tutorial run, so MySceneType reports the scene type for the quest type last passed
        /// there.
        /// </summary>
        private UiSceneType? _mySceneType = UiSceneType.Quest;
        protected override UiSceneType? MySceneType { get { return _mySceneType; } }

        protected override DestinationPageType MyPageType
        {
            get { return DestinationPageType.Quest; }
        }
        [SerializeField]
        private Button _returnArea;
        public Button ReturnArea { get { return _returnArea; } }
        /// <summary>復刻キャンペーン開始時間</summary>
        private readonly DateTime campaignStartAt = DateTime.Parse("2020/04/15 12:00:00");

        /// <summary>復刻キャンペーン終了時間</summary>
        private readonly DateTime campaignEndAt =  DateTime.Parse("2020/05/07 12:00:00");

        /// <summary>スケジュール</summary>
        [SerializeField]
        private GameObject _schedule;

        /// <summary>壁連打アイテム用パネル</summary>
        [SerializeField]
        private EventQuestItemPanel questItemPanel;

        /// <summary>レイドイベントアイテム用パネル</summary>
        [SerializeField]
        private RaidEventItem raidEventItem;

        /// <summary>スケジュール画像</summary>
        [SerializeField]
        private Image schedule;

        /// <summary>復刻画像</summary>
        [SerializeField]
        private Image campaignSchedule;

        /// <summary>
        /// Guards ChangeLayer; it is true only between the start and the end of one switch.
        /// </summary>
        private bool isChanging;


        public override SceneFlag MySceneFlag
        {
            get { return SceneFlag.Quest; }
        }


        private void Start()
        {
            // Only on screens wider than the default aspect are the schedule, raid item and quest
            // item panel rescaled and moved; otherwise their scene positions are kept.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                _schedule.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                _schedule.gameObject.transform.localPosition = new Vector2(30.0f, 0.0f);

                Vector3 raidPosition = raidEventItem.gameObject.transform.localPosition;

                // Rect widths are the unscaled layout sizes, so the gap is half the width
                // difference before scaling. Example: schedule 400 wide, raid item 200 wide,
                // schedule at x 30 gives gap 100 and raid x = 30 + 100 - 100 = 30.
                var gap = (_schedule.GetComponent<RectTransform>().rect.width - raidEventItem.GetComponent<RectTransform>().rect.width) / 2;
                raidPosition.x = _schedule.gameObject.transform.localPosition.x + raidEventItem.GetComponent<RectTransform>().rect.width / 2 - gap;

                raidEventItem.gameObject.transform.localPosition = raidPosition;
                raidEventItem.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;

                // The quest panel takes the raid item's x and z, but its y becomes its own y plus
                // half the raid item's height, so the two panels share a column.
                Vector3 questItemPosition = raidEventItem.gameObject.transform.localPosition;
                questItemPanel.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                questItemPosition.y = questItemPanel.gameObject.transform.localPosition.y + raidEventItem.GetComponent<RectTransform>().rect.height / 2;
                questItemPanel.gameObject.transform.localPosition = questItemPosition;
            }

            // Cancelling on the return area hides it and steps the view one layer back in its
            // history.
            _returnArea.OnCancel(_ => {
                _returnArea.gameObject.SetActive(false);
                FindObjectOfType<SceneModel>().View.ViewLayerHistoryBack();
            });

            // 復刻キャンペーンの開催期間中であれば復刻スケジュールを表示
            DateTime now = TimeService.Instance.NowOnServer;
            // Uses the server clock, not the device clock; the start is inclusive and the end
            // exclusive. Outside the window the images keep their scene-set active states.
            if (campaignStartAt <= now && campaignEndAt > now)
            {
                schedule.gameObject.SetActive(false);
                campaignSchedule.gameObject.SetActive(true);
            }

        }

        /// <summary>
        /// Each subscription below except the event item one is tied to this component's lifetime
        /// with AddTo.
        /// </summary>
        protected override void PageBind(SceneModel model)
        {
              //クエスト選択画面では戻るボタンを非表示
            SceneModel.View.OnLayerLeaveFrom(ViewLayerFlagName.QuestStageList)
                .Subscribe(_ =>
                {
                    // A separate subscription below also hides the quest item panel on the same
                    // layer exit.
                    _returnArea.gameObject.SetActive(false);
                }).AddTo(this);

            SceneModel.View.OnLayerChangeTo(ViewLayerFlagName.QuestMain)
                .Subscribe(_ =>
                {
                    _schedule.gameObject.SetActive(true);
                }).AddTo(this);

            SceneModel.View.OnLayerChangeTo(ViewLayerFlagName.QuestMap)
                .Subscribe(_ =>
                {
                    // Entering the map forces the selected type to Area and hides both item
                    // panels, whatever type was selected before.
                    PageModel.SelectedQuestType = QuestType.Area;
                    questItemPanel.gameObject.SetActive(false);
                    raidEventItem.gameObject.SetActive(false);
                }).AddTo(this);

            SceneModel.View.OnLayerLeaveFrom(ViewLayerFlagName.QuestMain)
                .Subscribe(_ =>
                {
                    _schedule.gameObject.SetActive(false);
                }).AddTo(this);

            //エリア変更  ※どの画面からでも遷移できる(前回遊んでいた画面へ)
            PageModel.OnChangeArea
                .Where(a => a != null)
                .Subscribe(async t =>
                {
                    // Item2 is a per-event flag; the background is swapped only when it and the
                    // world's isChangeSameScreenBackground are both set, which ChangeLayer turns
                    // on before its own background change.
                    if (t.Item2 && model.World.isChangeSameScreenBackground)
                        await SceneModel.World.ChangeBackground("AreaMap/" + t.Item1.BackgroundImageResourceId);
                }).AddTo(this);

            PageModel.OnShowDungeonConfirmDialog
                .Subscribe(_ =>
                {
                    ShowDungeonConfirmDialog();
                }).AddTo(this);

            // Every bind resets the selected party to the first one.
            PageModel.selectedPartyNumber.Value = 1;

            PageModel.OnReturnAreaActive
                .Subscribe(active =>
                {
                    _returnArea.gameObject.SetActive(active);
                }).AddTo(this);

            PageModel.OnActiveRaidInfoIcon
                .Subscribe(active =>
                {
                    questMenu.RaidInfoIcon.SetActive(active);
                }).AddTo(this);

            // SkipLatestValueOnSubscribe ignores the value already present at subscription time.
            // After the switch the value is reset to null, which the Where filter drops, so
            // assigning the same type again later still triggers a switch.
            PageModel.NextType
                .SkipLatestValueOnSubscribe()
                .Where(layer => layer != null)
                .Subscribe(async layer =>
                {
                    await ChangeLayer((QuestType)layer);
                    PageModel.NextType.Value = null;

                }).AddTo(this);

            // クエスト開放アイテム表示を監視
            SceneModel.View.OnLayerChangeTo(
                new ViewLayerFlagName[]{ ViewLayerFlagName.QuestMain, ViewLayerFlagName.QuestRaid, ViewLayerFlagName.QuestStageList, ViewLayerFlagName.RaidPointSelect }
                 ).Subscribe(_ =>
            {
                // Entering any of these four layers refreshes the item panel from
                // SelectedQuestType.
                ShowQuestOpenItemPanel();

            }).AddTo(this);

            SceneModel.View.OnLayerLeaveFrom(ViewLayerFlagName.QuestStageList)
                .Subscribe(_ =>
                {
                    questItemPanel.gameObject.SetActive(false);
                }).AddTo(this);

            SceneModel.View.OnLayerChangeTo(ViewLayerFlagName.QuestParty)
                .Subscribe(_ =>
                {
                    raidEventItem.gameObject.SetActive(false);
                }).AddTo(this);

            PageModel.OnSetEventItemPanel
                .Subscribe(_eventId => 
                {
                    var items = QuestService.Instance.GetEventGatheringItem(_eventId);
                    SetItemPanel(items);
                    // The panel is shown only when the event has at least one gathering item;
                    // SetItemPanel leaves it untouched for an empty list.
                    questItemPanel.gameObject.SetActive(items.Any());
            });

            // Passes the emitted type directly, which may differ from SelectedQuestType at that
            // moment.
            PageModel.OnChangeQuestType.Subscribe(questType => ShowQuestOpenItemPanel(questType)).AddTo(this);
        }

        protected override async Task OnEnterPage(bool isFirstEnter)
        {
            // DeployMenu and SetScheduleImage are async void and not awaited, so the rest of this
            // method runs while they may still be loading.
            DeployMenu();
            SetScheduleImage();

            // The model is cleared before the initial type is pushed, so the history starts from
            // the type this entry opens with.
            PageModel.ClearModel.OnNext(Unit.Default);
            PageModel.QuestTypeHistories.Push(PageModel.InitialQuestType);

            PageModel.SelectedQuestType = PageModel.InitialQuestType;

            if (PageModel.InitialQuestType == QuestType.Area)
            {
                // With a newly appeared zone the latest stage is chosen; otherwise the current
                // zone is pushed to the point and the stage list is requested.
                if (PageModel.IsAppearNewZone) PageModel.SetLatestStage();

                if (!PageModel.IsAppearNewZone)
                {
                    PageModel.SetZoneToPoint.OnNext(PageModel.currentAreaZone.Value);
                    PageModel.SetStageList.OnNext(Unit.Default);
                }
            }

            // The unit-limit dialog is skipped for Dungeon and Area; OnLeavePage sets questType to
            // None on the way out.
            if (PageModel.CheckUnitLimitOver() && PageModel.questType.Value != QuestType.Dungeon && PageModel.questType.Value != QuestType.Area)
            {
                PageModel.ShowUnitLimitDialog.OnNext(this);
            }

            // The raid defeat dialog appears only when entering on Raid with a pending reward
            // result, and it is awaited so the tutorial starts after it.
            if (PageModel.InitialQuestType == QuestType.Raid && PageModel.RaidRewardResult != null)
            {
                var dialogArg = new RaidDefeatDialog.DialogArgs();
                dialogArg.RaidRewardResult.Add(PageModel.RaidRewardResult);
                dialogArg.IsHome = false;
                if (PageModel.RaidRewardResult.ItemReceiveState == ItemReceiveState.Receiving)
                {
                    // For a reward still in the Receiving state, a message dialog opens once the
                    // defeat dialog is hidden.
                    dialogArg.onHide = () => {
                        this.SceneModel.View.ShowMessageDialog("確認", "アイテムの使用期限が過ぎています。", null, null, true);
                    };
                }
                await RaidDefeatDialog.ShowDialog(dialogArg, this);
                // Cleared so the same reward is not shown on a later entry.
                PageModel.RaidRewardResult = null;
            }

            // The tutorial for the initial type runs before any feature-release notifications are
            // shown.
            await PlayTutorialUiScene(PageModel.InitialQuestType);

            ShowNotificationMessage();
        }

        protected void SetQuestItemPanel()
        {
        }

        protected async void DeployMenu()
        {
            // Margins are applied with a center anchor when the menu prefab is placed.
            LayoutOption option = new LayoutOption() { MarginLeft = 15, MarginTop = 135, UseCenterAnchor = true };

            // Only the first entry deploys the menu and wires the buttons; later entries reuse it,
            // so the click handlers are never added twice.
            if (questMenu == null)
            {
                questMenu = await SingletonMonoBehaviour<QuestComponentPrefabCache>.Instance.DeployQuestMenu(this, option);

                // Each menu button routes through ChangeLayer, which ignores taps for the type
                // already showing, except Area.
                questMenu.RaidButton.OnClick(async _ => {
                    await ChangeLayer(QuestType.Raid);
                });

                questMenu.WeeklyButton.OnClick(async _ => {
                    await ChangeLayer(QuestType.DayOfWeek);
                });

                questMenu.EventButton.OnClick(async _ => {
                    await ChangeLayer(QuestType.Event);
                });

                questMenu.AreaButton.OnClick(async _ => {
                    await ChangeLayer(QuestType.Area);
                });

                questMenu.DungeonButton.OnClick(async _ => {
                    await ChangeLayer(QuestType.Dungeon);
                });

                questMenu.ReprintRegularEventButton.OnClick(async _ => {
                    await ChangeLayer(QuestType.ReprintEvent);
                });

                // The raid icon is refreshed once on deploy; ChangeLayer refreshes it after each
                // switch.
                await RaidInfoUpdateAsync();
            }
        }

        protected override Task OnLeavePage()
        {
            // Leaving clears the item panel and the latest-stage, new-zone and quest-type state,
            // so the next entry starts from InitialQuestType alone.
            questItemPanel.gameObject.SetActive(false);
            PageModel.IsLatestStage = false;
            PageModel.IsAppearNewZone = false;
            PageModel.questType.Value = QuestType.None;
            return Task.CompletedTask;
        }

        private async Task ChangeLayer(QuestType type)
        {
            // The isChanging flag stops a second menu tap from starting another switch while
            // backgrounds, tutorials or raid info are still being awaited. It is set only after
            // the check passes and is cleared when the switch ends, even if an awaited step
            // throws.
            if (CheckChangeAnotherQuestType(type) && !isChanging)
            {
                isChanging = true;
                try
                {
                // Set before the model changes so the following layer and background updates start
                // in the non-animated mode.
                SceneModel.View.NonAnimationBlock = true;

                // All three type fields are set to the same value, which makes
                // CheckChangeAnotherQuestType reject a repeat of this type until one of them
                // changes.
                PageModel.InitialQuestType = type;

                PageModel.SelectedQuestType = type;

                PageModel.questType.Value = type;

                SceneModel.World.isChangeSameScreenBackground = true;
                // The flag is raised first so an area-change event during the switch may also
                // change the background.
                await SceneModel.World.ChangeBackground(Preloader.BackgroundImageSetting.imagePath);


                // Pushed only when it differs from the top, so repeated Area switches do not stack
                // duplicate entries.
                if (PageModel.QuestTypeHistories.Count == 0 || PageModel.QuestTypeHistories.Peek() != type)
                    PageModel.QuestTypeHistories.Push(type);
                
                // When QuestMain is already showing, only the block flag and quest type are
                // updated; otherwise setting LayerFlag moves the view to QuestMain.
                if (SceneModel.View.CurrentFlagName == ViewLayerFlagName.QuestMain)
                {
                    SceneModel.View.NonAnimationBlock = PageModel.questType.Value == type ? false : true;
                    PageModel.questType.Value = type;
                }
                else
                {
                    SceneModel.View.LayerFlag = ViewLayerFlagName.QuestMain;
                }
                // The tutorial and the raid check run after the layer change, in that order.
                await PlayTutorialUiScene(type);
                await RaidInfoUpdateAsync();

                }
                finally
                {
                    isChanging = false;
                }
            }
        }

        private bool CheckChangeAnotherQuestType(QuestType type)
        {
            // True when the type differs from the initial, selected and current types, or whenever
            // it is Area. Example: with Raid showing, a Raid tap returns false, while an Area tap
            // with Area showing returns true.
            return (type != PageModel.InitialQuestType && type != PageModel.SelectedQuestType && 
                        type != PageModel.questType.Value) || type == QuestType.Area;
        }

        private void ShowQuestOpenItemPanel()
        {
            ShowQuestOpenItemPanel(PageModel.SelectedQuestType);
        }

        private void ShowQuestOpenItemPanel(QuestType? questType)
        {
            var items = new List<BaseItemEntity>();

            // Decides at the end which of the two panels may be shown; for Raid, items stays
            // empty, so only the raid item can appear.
            Boolean raid = questType == QuestType.Raid;

            switch (questType)
            {
                case QuestType.Event:
                    // Event items are listed only when an event quest is set and the stage list is
                    // showing; otherwise the title is cleared and the panel hidden.
                    if (PageModel.currentEventQuest.Value != null
                        && SceneModel.View.CurrentFlagName == ViewLayerFlagName.QuestStageList)
                    {
                        if (PageModel.currentEventQuest.Value.QuestOpenItems.Count > 0)
                        {
                            questItemPanel.TitleText = "イベント解放アイテム";
                            items = PageModel.currentEventQuest.Value.QuestOpenItems;
                        }
                        else // ステージが全て解放済み=開放アイテム数が0
                        {
                            questItemPanel.TitleText = "イベントアイテム";
                            items = QuestService.Instance
                                    .GetEventGatheringItem(PageModel.currentEventQuest.Value.EventId);
                        }
                    }
                    else
                    {
                        questItemPanel.TitleText = "";
                    }
                    break;

                case QuestType.DayOfWeek:
                    // Falls back to the first day-of-week quest when none is selected. Open items
                    // are listed only when the quest cannot be played now, but the title is always
                    // set.
                    var dayOfWeekQuest = (PageModel.currentDayOfWeekQuest.Value != null) ?
                      PageModel.currentDayOfWeekQuest.Value : QuestService.Instance.GetDayOfWeekQuests().First();

                    //チャレンジ可能時間でない場合は開放アイテムを表示
                    if (!dayOfWeekQuest.IsChallengeableNow)
                        items = dayOfWeekQuest.QuestOpenItems;

                    questItemPanel.TitleText = "曜日クエスト解放アイテム";
                    break;

                case QuestType.Raid:
                    if (PageModel.RaidEventEntity == null)
                        break;
                    // Opening the raid panel from the raid item calls UpdateRaid on the model
                    // through OpenCallBack.
                    Gemini.Raid.RaidEvent.ShowParameter raidParaMeter = new Gemini.Raid.RaidEvent.ShowParameter
                    {
                        RaidEvent = RaidEventService.Instance.GetRaidEventEntity(PageModel.RaidEventEntity.Id),
                        OpenCallBack = () =>
                        {
                            PageModel.UpdateRaid();
                        }
                    };

                    var raidEventEntity = RaidEventService.Instance.GetRaidEventEntity(PageModel.RaidEventEntity.Id);
                    // The raid item gets the event's open item and a click handler that shows the
                    // raid event panel.
                    raidEventItem.Initialize(raidEventEntity.QuestOpenItem, async () =>
                    {
                        await SceneModel.View.Events.ShowPanelRaidEvent(raidParaMeter, this);
                    });
                    break;

                case QuestType.Dungeon:
                    if(PageModel.currentDungeonQuest.Value == null)
                    {
                        break;
                    }

                    var currentDungeonQuest = PageModel.currentDungeonQuest.Value;

                    var stage = DungeonService.Instance.GetDungeonQuestStages(currentDungeonQuest.DungeonQuestId)
                                                        .FirstOrDefault();
                    // Keys are grouped by item id and one item kept per group, so each item
                    // appears once. Example: keys for items A, A, B give [A, B].
                    items = DungeonService.Instance.GetSectionChallengeKey(stage.SectionId)
                            .GroupBy(key => key.Item.Id)
                            .Select(keyGroup => keyGroup.FirstOrDefault().Item)
                            .ToList();

                    questItemPanel.TitleText = "冥界ダンジョン解放アイテム";
                    break;

                case QuestType.ReprintEvent:
                    // Always shows the same single gatherable item for this type.
                    items.Add(ItemService.Instance.GetItem(ItemType.Gatherable, 70049001));

                    questItemPanel.TitleText = "復刻イベント専用アイテム";
                    break;
                default:
                    break;
            }

            SetItemPanel(items);
            questItemPanel.gameObject.SetActive(!raid && items.Any());
            // The raid item also needs a raid event entity; without one both panels end up hidden.
            raidEventItem.gameObject.SetActive(raid && PageModel.RaidEventEntity != null);
        }

        private void SetItemPanel(List<BaseItemEntity> items)
        {
            // An empty list returns before any panel state changes, leaving visibility to the
            // caller.
            if (!items.Any())
                return;
            // One item is placed in the single slot and two fill the left and right slots; with
            // three or more only the object state is set and no item info is filled in.
            questItemPanel.SetItemObjectState(items.Count);
            switch (items.Count)
            {
                case 0:
                    break;
                case 1:
                    questItemPanel.SetItemInfo(items[0], EventQuestItemPanel.Position.One);
                    break;
                case 2:
                    questItemPanel.SetItemInfo(items[0], EventQuestItemPanel.Position.Left);
                    questItemPanel.SetItemInfo(items[1], EventQuestItemPanel.Position.Right);
                    break;
                default:
                    break;
            }
        }


        private async Task RaidInfoUpdateAsync()
        {
            // The result is mirrored to both the menu icon and the home model's raid notice.
            var isActive = await RaidService.Instance.ExistActiveQuest();
            questMenu.RaidInfoIcon.SetActive(isActive);
            SceneModel.FindModel<HomeModel>().RaidNoticeActive(isActive);
        }

        private void AddNotifyMessage(FlowText flowText, int lineHeight, string message)
        {
            // Splits on CRLF, CR or LF so each source line is parsed separately and ends with its
            // own line feed.
            foreach (string line in message.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None))
            {
                string remaining = line;
                while (remaining.Length > 0)
                {
                    // Text before a bracket is emitted as text, a bracketed name becomes an icon,
                    // and anything without a bracket is emitted as text. Example: "Get [gem] now"
                    // gives text "Get ", icon "gem", text " now".
                    int openIndicatorIndex = remaining.IndexOf('[');
                    if (openIndicatorIndex > 0)
                    {
                        flowText.AddTextLine(remaining.Substring(0, openIndicatorIndex), lineHeight);
                        remaining = remaining.Substring(openIndicatorIndex);
                    }
                    else if (openIndicatorIndex == 0)
                    {
                        int closeIndicatorIndex = remaining.IndexOf(']', openIndicatorIndex);
                        // An unclosed bracket writes the rest of the line as plain text, bracket
                        // included.
                        if (closeIndicatorIndex < 0)
                        {
                            flowText.AddTextLine(remaining, lineHeight);
                            break;
                        }
                        string spriteName = remaining.Substring(openIndicatorIndex + 1, closeIndicatorIndex - openIndicatorIndex - 1);
                        Sprite sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.NotificationIconAtlas.GetSprite(spriteName);
                        // A name not found in the notification atlas is dropped and no text is
                        // written in its place.
                        if (sprite != null)
                        {
                            flowText.AddImage(sprite, -1f, lineHeight);
                        }
                        remaining = remaining.Substring(closeIndicatorIndex + 1);
                    }
                    else
                    {
                        flowText.AddTextLine(remaining, lineHeight);
                        break;
                    }
                }
                flowText.AddLineFeed();
            }
        }

        protected async Task PlayTutorialUiScene(QuestType type)
        {
            //遷移先によってチュートリアルを変更する
            switch (type) {
                case QuestType.Area:
                    _mySceneType = UiSceneType.QuestSelectArea;
                    break;
                case QuestType.Dungeon:
                    _mySceneType = UiSceneType.QuestSelectDungeon;
                    break;
                case QuestType.Raid:
                    _mySceneType = UiSceneType.QuestList;
                    break;
                default:
                    _mySceneType = UiSceneType.Quest;
                    break;
            }
            await PlayTutorialUiScene();
        }

        protected override bool CanPlayingUITutorial()
        {
          if (this.MySceneType != null)
          {
            return true;
          }
          else
          {
            return true;
          }
        }

        private bool CanPlayingDungeonScenario()
        {
            var opendDungeonQuests = DungeonService.Instance.GetOpenedDungeonQuests();

            if (!opendDungeonQuests.Any())
                return false;

            foreach (var dungeon in opendDungeonQuests)
            {
                if (dungeon.IsCleared)
                    return false;

                var progressStages = dungeon.Stages.Where(s => s != null && s.IsOpened);
                if (progressStages.Count() > 0 && progressStages.Count(s => s.IsCleared) <= 0)
                    continue;

                return false;
            }

            return true;
        }

        protected void ShowNotificationMessage()
        {
            // No dialog is created when there are no pending messages.
            if (PageModel.NotificationMessages.Count == 0)
                return;
            var flowText = ScriptableObject.CreateInstance<FlowText>();
            bool isFirstLine = true;
            foreach (var message in PageModel.NotificationMessages)
            {
                // Every message starts with a line feed and those after the first add one more.
                // Example: two messages give LF, the first message's lines, LF, LF, then the
                // second message.
                if (isFirstLine)
                {
                    isFirstLine = false;
                }
                else
                {
                    flowText.AddLineFeed();
                }
                flowText.AddLineFeed();
                AddNotifyMessage(flowText, 18, message);
            }

            SceneModel.View.ShowMessageDialog("機能解放", flowText, () => {
            }, null, true, true, true);
            // Cleared after the dialog opens so the same messages are not shown on the next entry.
            PageModel.NotificationMessages.Clear();
            PageModel.IsReleseQuest = false;
        }

        private void ShowDungeonConfirmDialog()
        {
            var currentStage = GeServerAgent.ServerProvider.Model.Dungeon.GetCurrentDungeonStage();
            // Nothing is shown when no suspended dungeon stage exists.
            if (currentStage != null)
            {
                // Resuming restores the meal from the saved quest data, clears the guest squad,
                // sets the current stage, starts the stage on the server and loads BattleMap, in
                // that order.
                Action OnConectinue = async () => {
                    // The lambda runs as an Action that nobody awaits, so its errors are caught
                    // here and passed to ExceptionHandler.
                    try
                    {
                        var questData = GeServerAgent.ServerProvider.Model.Dungeon.GetDungeonQuestData();
                        if (questData != null)
                        {
                            if (questData.MealSpecId != null)
                            {
                                var queMeal = GeServerAgent.ServerProvider.Model.Item.GetMealMasterBySpecId((long)questData.MealSpecId);
                                PageModel.currentMeal.Value = queMeal != null ? queMeal : null;
                            }
                        }
                        FriendService.Instance.SetCurrentGuestSquad(null);

                        PageModel.currentStage.Value = currentStage;

                        await GeServerAgent.ServerProvider.Model.Dungeon.StartDungeonStage(currentStage);

                        await SceneModel.Loader.Load(SceneFlag.BattleMap, false);
                    }
                    catch (Exception e)
                    {
                        SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                    }
                };

                // Any dialog already open is hidden before the confirmation is shown; cancelling
                // does nothing.
                this.SceneModel.View.HideDialog(null, null);
                this.SceneModel.View.ShowConfirmDialog(
                    "冥界ダンジョン中断",
                    "中断データがありますが再開しますか？\r\n中断している冥界ダンジョン：" + currentStage.StageName,
                    OnConectinue,
                    () =>
                    {
                    },
                    "再開",
                    "キャンセル");
            }
        }

        private async void SetScheduleImage()
        {
            // The schedule image is loaded from the first entry's resource id; a null list leaves
            // the current sprite in place.
            var list = QuestService.Instance.GetDayOfWeekQuestImage();

            if (list == null)
            {
                return;
            }
            schedule.sprite = await DayOfWeekQuestImageSetting.CreateInstance(list[0].ResourceId).Load();
        }
    }
}
