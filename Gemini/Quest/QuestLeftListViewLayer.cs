/*
 * Builds and shows the left-hand quest list for the quest menu: one banner icon per area, raid,
 * event, day-of-week, dungeon or reprint event, chosen by the page's current quest type. Page
 * events and layer changes drive DeployQuestListPanel, which creates the shared list panel once,
 * and SetIcon, which fills it through one Make…IconList builder per quest type. Clicking an icon
 * writes the selection into PageModel, then ChangeViewLayer switches the view layer and
 * UpdateMySceneType records the matching scene type. The panel, the title header and the year-tab
 * header are cached in fields and reused until the page is left.
 */
using System;
using System.Linq;
using UniRx;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Area;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider;

using Gemini;

namespace Gemini.Quest {
    using Resource.Cache;
    
    /// <summary>
    /// A view layer bound to the QuestMain layer flag; its visibility is toggled by layer-change
    /// subscriptions and the enter/leave hooks.
    /// </summary>
    public class QuestLeftListViewLayer : QuestListLayerBase {
        
        #region UnityComponents
        /// <summary>
        /// Prefab cloned by MakeRecommendIconList for its progress banner.
        /// </summary>
        [SerializeField]
        QuestBanner CurrentlyProgressBanner;
        /// <summary>
        /// Prefab for the reprint year tabs, instantiated at most once by
        /// SetReprintRegularYearTabHeader.
        /// </summary>
        [SerializeField]
        ReprintRegularYearTab _reprintRegularYearTabHeaderPrefab;
        #endregion UnityComponents

        #region
        /// <summary>
        /// Counts event icons built; MakeEventQuestIconList only increments it and
        /// MakeRecommendIconList resets it to zero before using it as an insertion index.
        /// </summary>
        int eventQuestCount;
        /// <summary>
        /// Title header taken lazily from the list panel and shown for every quest type except
        /// ReprintRegular.
        /// </summary>
        ListTitle _titleHeader;
        /// <summary>
        /// Year-tab header created on the first reprint display and reused afterwards; it is shown
        /// only while the title header is hidden.
        /// </summary>
        ReprintRegularYearTab _reprintRegularYearTabHeader;
        #endregion

        #region ViewLayerOverride

        public override ViewLayerFlagName MyLayerFlagName => ViewLayerFlagName.QuestMain;

        protected override UiSceneType? MySceneType => _mySceneType;
        /// <summary>
        /// Starts as QuestMenu and is rewritten by UpdateMySceneType when the layer is entered or
        /// an icon is clicked.
        /// </summary>
        private UiSceneType? _mySceneType = UiSceneType.QuestMenu;
        protected override DestinationPageType MyPageType { get; }

        /// <summary>
        /// Wires the reactions that keep the list in step with the page model; each subscription is
        /// tied to this component's lifetime through AddTo(this).
        /// </summary>
        protected override void ViewLayerBind(SceneModel model) {
            // Each quest type change rebuilds the icon list for the new type.
            PageModel.OnChangeQuestType.Subscribe(async (questType) => {
                await SetIcon(questType);
            }).AddTo(this);

            // On the stage-list layer this list stays hidden while the panel is ensured and the
            // quest type is reset, so it never shows stale content.
            this.SceneModel.View.OnLayerChangeTo(ViewLayerFlagName.QuestStageList).Subscribe(async _ => {
                gameObject.SetActive(false);
                // Read before DeployQuestListPanel, because that call assigns listPanel;
                // afterwards it could no longer tell whether the panel was just created.
                var isUnselectLayer = (this.listPanel == null);
                await DeployQuestListPanel();
                // Resets the type when the panel is new or the type has drifted from
                // InitialQuestType; otherwise the current value is left untouched.
                if (isUnselectLayer || PageModel.questType.Value != PageModel.InitialQuestType) {
                    PageModel.questType.Value = PageModel.InitialQuestType;
                }
               // The list reappears for every selected type except Area.
               gameObject.SetActive(PageModel.SelectedQuestType != QuestType.Area);
            }).AddTo(this);

            // Returning to the main or raid layer hides the stage list and makes sure the panel
            // exists before showing this list again.
            this.SceneModel.View.OnLayerChangeTo(ViewLayerFlagName.QuestMain, ViewLayerFlagName.QuestRaid)
            .Subscribe(async layer => {
                PageModel.ShowStageList.OnNext(false);
                await DeployQuestListPanel();
                gameObject.SetActive(true);
            }).AddTo(this);

            // A raid refresh request either updates badges or rebuilds the raid list; see
            // RefreshRaidIcon.
            PageModel.OnRefreshRaidIcon.Subscribe(async _ => {
                await RefreshRaidIcon();
            }).AddTo(this);
        }

        protected override Task OnEnterPage(bool isFirstEnter) {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Installs the back handler and then builds the panel and icons for the initial quest
        /// type.
        /// </summary>
        protected override async Task OnEnterViewLayer(bool isFirstEnter) {
            // Back handler, driven by the QuestTypeHistories stack. With history [Area, Event], it
            // pops Event, restores Area as initial, selected and current type, and returns true.
            // With history [Area], the pop leaves the stack empty and it returns false, which per
            // the comment below leaves this level.
            SceneModel.View.ContextBackAction = () => {
                if(PageModel.QuestTypeHistories.Count > 0) {
                    //クエストページの最終QuestTypeを削除 
                    PageModel.QuestTypeHistories.Pop();
                    //一つ前の階層へ
                    if (PageModel.QuestTypeHistories.Count > 0) {
                        PageModel.InitialQuestType = PageModel.QuestTypeHistories.Peek();
                        PageModel.SelectedQuestType = PageModel.InitialQuestType;
                        PageModel.questType.Value = PageModel.InitialQuestType;
                        PageModel.UpdateBackground();
                        //クエストページの最上位ならレイヤー遷移させない
                        if(SceneModel.View.ViewLayerHistories.Count > 1 && PageModel.QuestTypeHistories.Count == 0) {
                            return Task.FromResult(false);
                        }
                        return Task.FromResult(true);
                    }
                }
                //一階層に戻る
                return Task.FromResult(false);
            };

            // Set for the duration of setup and cleared after the icons are built and the scene
            // type is updated.
            this.SceneModel.View.NonAnimationBlock = true;

            this.SceneModel.World.isChangeSameScreenBackground = true;
            // The panel must exist before SetIcon runs, because SetIcon skips all icon work while
            // listPanel is null.
            await DeployQuestListPanel();
            await SetIcon(PageModel.InitialQuestType);
            gameObject.SetActive(true);

            // Keeps MySceneType in line with the quest type shown on entry; for example, Raid
            // gives QuestRaid.
            UpdateMySceneType(PageModel.InitialQuestType);
            this.SceneModel.View.NonAnimationBlock = false;
        }

        #region Private Quest List Method
        /// <summary>
        /// Creates the list panel only when none exists, so repeated calls from layer changes and
        /// page entry reuse one panel. The numbers are fixed pixel sizes and margins for the panel,
        /// its scroll list and its header.
        /// </summary>
        protected async Task DeployQuestListPanel() {
            if (this.listPanel == null) {
                var panelLayout = new LayoutOption() {
                    Width = 525, Height = 520,
                    MarginLeft = 150, MarginTop = 15,
                    UseCenterAnchor = true
                };
                var listLayout = new ListLayoutOption() {
                    Width = 438, Height = 370,
                    MarginTop = 70, MarginLeft = 43,
                    SpacingScrollbarForSide = 8,
                    ListPadding = new RectOffset(15, 0, 10, 10),
                    UseCenterAnchor = true
                };
                var headerLayout = new LayoutOption() {
                    MarginTop = 35,
                    MarginLeft = 27
                };
                this.listPanel = await QuestComponentPrefabCache.Instance.DeployQuestListPanel(this, panelLayout, listLayout, headerLayout);
                // Moving the empty-state text to the last sibling draws it above the list; it
                // starts hidden and SetIcon decides when to show it.
                listPanel.PanelDungeonEmptyText.transform.SetAsLastSibling();
                listPanel.PanelDungeonEmptyText.gameObject.SetActive(false);
            }
        }

        protected override Task OnLeaveViewLayer() {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // this guards deactivation after teardown.
            if (this != null && gameObject != null) {
                gameObject.SetActive(false);
            }

            return Task.CompletedTask;
        }

        protected override Task OnLeavePage() {
            // Dropping the reference makes the next DeployQuestListPanel build a new panel.
            this.listPanel = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Rebuilds the icons for one quest type: it resets the icon area's size and position,
        /// picks a builder and header by type, toggles the dungeon empty text, then adds the icons.
        /// Animation is blocked for the whole call, and nothing changes if no panel exists yet.
        /// </summary>
        async Task SetIcon(QuestType questType) {
            SceneModel.View.NonAnimationBlock = true;

            if (this.listPanel != null) {
                this.listPanel._iconList.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(483, 370);
                this.listPanel._iconList.transform.localPosition = new Vector2(42, -35);

                // Starts empty, so a quest type with no case below adds no icons.
                var iconList = new List<QuestIconBase>();

                switch (questType) {
                    case QuestType.Area:
                        iconList = await MakeAreaIconList();
                        SetListTitleHeader("エリア");
                        break;
                    case QuestType.Raid:
                        iconList = await MakeRaidIconList();
                        SetListTitleHeader("レイドボス");
                        break;
                    case QuestType.Event:
                        iconList = await MakeEventQuestIconList();
                        SetListTitleHeader("イベント");
                        break;
                    case QuestType.DayOfWeek:
                        iconList = await MakeDayOfWeekQuestIconList();
                        SetListTitleHeader("曜日クエスト");
                        break;
                    case QuestType.Dungeon:
                        iconList = await MakeDungeonQuestIconList();
                        SetListTitleHeader("冥界ダンジョン");
                        break;
                    case QuestType.ReprintRegular:
                        // Uses the year of the selected reprint event and falls back to
                        // Year2018_01 when there is no event, no year, or the year is None. For
                        // example, a selected event whose year is None opens the Year2018_01 tab.
                        ReprintRegularYearType reprintRegularYearType = (PageModel.currentReprintRegularEvent.Value != null)
                            && (PageModel.currentReprintRegularEvent.Value.ReprintRegularYearType != null) ? (PageModel.currentReprintRegularEvent.Value.ReprintRegularYearType.Value != ReprintRegularYearType.None ? PageModel.currentReprintRegularEvent.Value.ReprintRegularYearType.Value : ReprintRegularYearType.Year2018_01) : ReprintRegularYearType.Year2018_01;
                        iconList = await MakeReprintRegularQuestIconList(reprintRegularYearType);
                        SetReprintRegularYearTabHeader(reprintRegularYearType);
                        break;
                }

                if (this.listPanel.PanelDungeonEmptyText != null && this.listPanel.PanelDungeonEmptyText.gameObject != null) {
                    // The empty text appears only for the Dungeon type when no icon was built;
                    // MakeDungeonQuestIconList fills in its wording.
                    this.listPanel.PanelDungeonEmptyText.gameObject.SetActive(iconList.Count < 1 && questType == QuestType.Dungeon);
                }

                listPanel.AddIcon(iconList);
                //別タブで各状態を変更した際に充当レイドボスのタブに戻った時点でレッドドットをリフレッシュ
                if(questType == QuestType.Raid) {
                    SyncNotification();
                }
            }
            SceneModel.View.NonAnimationBlock = false;
        }

        /// <summary>
        /// Shows the plain title with the given text and hides the year tabs, so only one header is
        /// visible at a time.
        /// </summary>
        void SetListTitleHeader(string headerName) {
            if (_titleHeader == null) {
                _titleHeader = this.listPanel.GetHeader<ListTitle>();
            }
            _titleHeader.gameObject.SetActive(true);
            _titleHeader.Text = headerName;
            if (_reprintRegularYearTabHeader != null) {
                _reprintRegularYearTabHeader.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Shows the year tabs set to the given year and hides the plain title. On first use it
        /// creates the tab header under the list panel and subscribes to its tab changes.
        /// </summary>
        void SetReprintRegularYearTabHeader(ReprintRegularYearType reprintRegularYearType) {
            if (_reprintRegularYearTabHeader == null) {
                _reprintRegularYearTabHeader = GameObject.Instantiate<ReprintRegularYearTab>(_reprintRegularYearTabHeaderPrefab, this.listPanel.transform.position, Quaternion.identity, listPanel.transform);
                ((_reprintRegularYearTabHeader.transform as RectTransform).anchoredPosition) = new Vector3(52, -40, 0);
                _reprintRegularYearTabHeader.initialize();
                // Each tab selection rebuilds the list for that year; a button type not matched
                // below leaves the list empty and shows the empty message. The subscription lives
                // as long as this game object.
                _reprintRegularYearTabHeader.OnActiveTabIndex.Subscribe(async buttonType =>
                {
                    this.SceneModel.View.NonAnimationBlock = true;
                    var iconList = new List<QuestIconBase>();
                    switch (buttonType) {
                        case ReprintRegularYearTab.ButtonType.Year2018_01:
                            iconList = await MakeReprintRegularQuestIconList(ReprintRegularYearType.Year2018_01);
                            break;
                        case ReprintRegularYearTab.ButtonType.Year2019_01:
                            iconList = await MakeReprintRegularQuestIconList(ReprintRegularYearType.Year2019_01);
                            break;
                        case ReprintRegularYearTab.ButtonType.Year2019_02:
                            iconList = await MakeReprintRegularQuestIconList(ReprintRegularYearType.Year2019_02);
                            break;
                        case ReprintRegularYearTab.ButtonType.Year2020_01:
                            iconList = await MakeReprintRegularQuestIconList(ReprintRegularYearType.Year2020_01);
                            break;
                        case ReprintRegularYearTab.ButtonType.Year2020_02:
                            iconList = await MakeReprintRegularQuestIconList(ReprintRegularYearType.Year2020_02);
                            break;
                        case ReprintRegularYearTab.ButtonType.Year2021_01:
                            iconList = await MakeReprintRegularQuestIconList(ReprintRegularYearType.Year2021_01);
                            break;
                        case ReprintRegularYearTab.ButtonType.Year2021_02:
                            iconList = await MakeReprintRegularQuestIconList(ReprintRegularYearType.Year2021_02);
                            break;
                        case ReprintRegularYearTab.ButtonType.Year2022_01:
                            iconList = await MakeReprintRegularQuestIconList(ReprintRegularYearType.Year2022_01);
                            break;
                    }

                    // An empty year clears the list and shows a best-fit message; otherwise the
                    // message is blanked before the icons are added.
                    if (iconList.Count == 0) {
                        listPanel._iconList.Clear();
                        listPanel._iconList.SetEmptyText("現在公開中のイベントは有りません。\n今後のアップデートをお待ち下さい。");
                        listPanel._iconList.ChangeEmptyTextBestFit(true);
                    } else {
                        listPanel._iconList.SetEmptyText("");
                        listPanel.AddIcon(iconList);
                    }
                    this.SceneModel.View.NonAnimationBlock = false;
                }).AddTo(this.gameObject);
            }
            // Sets the tab after the one-time subscription so the requested year is applied to an
            // already wired header.
            _reprintRegularYearTabHeader.SetTab(reprintRegularYearType);
            _reprintRegularYearTabHeader.gameObject.SetActive(true);
            if (_titleHeader == null) {
                _titleHeader = this.listPanel.GetHeader<ListTitle>();
            }
            _titleHeader.gameObject.SetActive(false);
        }
        #endregion

        #region MakeQuestListContent
        /// <summary>
        /// Builds one area icon per area that is challengeable at the page's difficulty, plus an
        /// end-of-content message in one case. There is no await, so the task completes
        /// synchronously.
        /// </summary>
        async Task<List<QuestIconBase>> MakeAreaIconList() {
            var icons = new List<QuestIconBase>();
            var original = QuestComponentPrefabCache.Instance.AreaIcon;

            var challengeableAreas = AreaService.Instance.GetChallengeableAreas(PageModel.Difficulty).ToList();
            foreach (var area in challengeableAreas) {
                var icon = UnityEngine.Object.Instantiate(original);
                icon.UseWideFrameOnSelect = true;
                icon.Id = area.Id;
                Config.BannerImageConfig.BannerType bType = Config.BannerImageConfig.BannerType.Area;
                BannerImageSetting.CreateInstance(bType, area.BannerImageResourceId).SetQuestBannerImage(icon.Banner);
                // When the banner call leaves a sprite on the icon, the name text is blanked;
                // otherwise the area name, or an empty string, is shown instead.
                if (null != icon.Banner.sprite) {
                    icon.AreaName = string.Empty;
                }else {
                    icon.AreaName = area.Name ?? "";
                }

                // Selecting an area stores it in the page model and moves to the QuestMap layer
                // via ChangeViewLayer.
                icon.IconButton.OnClick(_ => {
                    this.listPanel._iconList.Select(icon.Id.ToString());
                    PageModel.SetArea(area);
                    PageModel.SelectedQuestType = QuestType.Area;
                    ChangeViewLayer(QuestType.Area);
                    
                });

                icons.Add(icon);
            }
            
            var allAreas = AreaService.Instance.GetAllAreas().ToList();
            // The end-of-content message is added only when every area is challengeable and the
            // last area is cleared on Normal. For example, with 5 of 5 areas open and the fifth
            // cleared, the message is appended.
            if (challengeableAreas.Count == allAreas.Count && allAreas.Last().IsCleared(StageDifficulty.Normal)) {
                var message = UnityEngine.Object.Instantiate(original);
                message.ActiveMessage("※現在公開中の内容はここまでです");
                icons.Add(message);
            }
            return icons;
        }

        /// <summary>
        /// Refreshes the raid appearances first, then builds one icon per active raid in ascending
        /// Priority order, reusing the area icon prefab with its name blanked.
        /// </summary>
        async Task<List<QuestIconBase>> MakeRaidIconList() {
            await RaidService.Instance.UpdateRaidQuestAppearings();

            var icons = new List<QuestIconBase>();
            var original = QuestComponentPrefabCache.Instance.AreaIcon;
            
            foreach (var raid in RaidService.Instance.GetActiveRaids().OrderBy(q => q.Priority)) {
                var icon = UnityEngine.Object.Instantiate(original);
                icon.UseWideFrameOnSelect = true;
                icon.Id = raid.Id;
                icon.AreaName = string.Empty;          
                
                Config.BannerImageConfig.BannerType bType = Config.BannerImageConfig.BannerType.Raid;
                BannerImageSetting.CreateInstance(bType, raid.BannerResourceId).SetQuestBannerImage(icon.Banner);

                // Clicking the raid that is already current only updates the highlight, with no
                // layer change.
                icon.IconButton.OnClick(_ => {
                    this.listPanel._iconList.Select(icon.Id.ToString());
                    if (PageModel.currentRaid.Value == raid) {
                        return;
                    }
                    PageModel.currentRaid.Value = raid;
                    PageModel.SelectedQuestType = QuestType.Raid;
                    ChangeViewLayer(QuestType.Raid);
                });

                icons.Add(icon);
            }
            return icons;
        }
        
        /// <summary>
        /// If the panel already holds AreaIcon instances, only the badges are updated; otherwise
        /// the whole raid list is rebuilt through SetIcon.
        /// </summary>
        async Task RefreshRaidIcon() {
            if (this.listPanel.GetAllIcon<AreaIcon>().Any()) {
                SyncNotification();
            } else {
                await SetIcon(QuestType.Raid);
            }
        }

        /// <summary>
        /// Turns on a raid icon's badge when any of its appearing or summoned quests is Prepared,
        /// and turns it off otherwise. Icons with no matching active raid are left as they are.
        /// </summary>
        void SyncNotification() {
            var icons = this.listPanel.GetAllIcon<AreaIcon>();
            foreach (var raid in RaidService.Instance.GetActiveRaids()) {
                var icon = icons.FirstOrDefault(i => i.Id == raid.Id);
                if (icon != null) {
                    var hasPreparedQuest = RaidService.Instance.GetRaidQuestAppearingListByRaidId(raid.Id)
                        .Any(raidQuest => raidQuest.State == RaidQuestStateType.Prepared) ||
                        RaidService.Instance.GetRaidQuestSummonListByRaidId(raid.Id)
                        .Any(raidQuest => raidQuest.State == RaidQuestStateType.Prepared);
                    icon.NotificationBadge.SetActive(hasPreparedQuest);
                }
            }
        }

        /// <summary>
        /// Syncs local time with the server before reading the event quests, then builds banners in
        /// ascending Priority order. The Challengeable marker is shown when the quest has any open
        /// items.
        /// </summary>
        async Task<List<QuestIconBase>> MakeEventQuestIconList() {
            var list = new List<QuestIconBase>();
            var original = QuestComponentPrefabCache.Instance.QuestBanner;

            await GeServerAgent.ServerProvider.Model.Time.SynchoronizeDifferenceLocal();
            foreach (var quest in GeServerAgent.ServerProvider.Model.Quest.GetEventQuests().OrderBy(q => q.Priority)) {
                var icon = UnityEngine.Object.Instantiate(original);
                icon.UseWideFrameOnSelect = true;
                Config.BannerImageConfig.BannerType bType = Config.BannerImageConfig.BannerType.Event;
                BannerImageSetting.CreateInstance(bType, quest.BannerResourceId).LoadTo(icon.Banner);
                icon.Challengeable.gameObject.SetActive(quest.QuestOpenItems.Any());
                icon.QuestType = QuestType.Event;
                icon.Id = quest.EventQuestId;
                list.Add(icon);
                eventQuestCount++;

                // A vs-numbers event that is not yet released gets a blocker showing its term and
                // no click handler, so it cannot be opened.
                if (QuestService.Instance.IsVsNumbers(QuestType.Event, quest.EventQuestId) && !QuestService.Instance.IsReleaseVsNumbersQuest(quest.EventQuestId)) {
                    icon.ActiveBlockerForVsNumbers(QuestService.Instance.GetCanNotChallengeTermForVsNumbers(quest.EventQuestId));
                }
                else {
                    icon.IconButton.OnClick(_ => {
                        PageModel.currentEventQuest.Value = quest;
                        PageModel.SelectedQuestType = QuestType.Event;
                        ChangeViewLayer(QuestType.Event);
                        listPanel._iconList.Select(icon.GetIconKey());
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// Builds reprint event banners for one year type in the order the service returns them,
        /// with no time sync.
        /// </summary>
        async Task<List<QuestIconBase>> MakeReprintRegularQuestIconList(ReprintRegularYearType reprintRegularYearType)
        {
            var list = new List<QuestIconBase>();
            var original = QuestComponentPrefabCache.Instance.QuestBanner;

            var reprintRegularEvents = EventService.Instance.GetReprintRegularEventsByYearType(reprintRegularYearType);

            foreach (var reprintRegularEvent in reprintRegularEvents)
            {
                var icon = UnityEngine.Object.Instantiate(original);
                icon.UseWideFrameOnSelect = true;

                Config.BannerImageConfig.BannerType bType = Config.BannerImageConfig.BannerType.Event;
                BannerImageSetting.CreateInstance(bType, reprintRegularEvent.BannerResourcePath).LoadTo(icon.Banner);
                icon.QuestType = QuestType.ReprintRegular;
                icon.Id = reprintRegularEvent.Id;

                icon.IconButton.OnClick(_ => {
                    PageModel.currentReprintRegularEvent.Value = reprintRegularEvent;
                    PageModel.SelectedQuestType = QuestType.ReprintRegular;
                    ChangeViewLayer(QuestType.ReprintRegular);
                    listPanel._iconList.Select(icon.GetIconKey());
                });
                list.Add(icon);
            }
            return list;
        }

        /// <summary>
        /// After a time sync, builds one banner per day-of-week quest. The Challengeable marker
        /// shows only when the quest is not challengeable now but has open items.
        /// </summary>
        async Task<List<QuestIconBase>> MakeDayOfWeekQuestIconList() {
            var list = new List<QuestIconBase>();
            var original = QuestComponentPrefabCache.Instance.QuestBanner;

            await GeServerAgent.ServerProvider.Model.Time.SynchoronizeDifferenceLocal();
            foreach (var quest in GeServerAgent.ServerProvider.Model.Quest.GetDayOfWeekQuests()) {
                var icon = UnityEngine.Object.Instantiate(original);
                icon.UseWideFrameOnSelect = true;

                Config.BannerImageConfig.BannerType bType = Config.BannerImageConfig.BannerType.Weekly;
                BannerImageSetting.CreateInstance(bType, quest.BannerResourceId).SetQuestBannerImage(icon.Banner);
                icon.Challengeable.gameObject.SetActive(!quest.IsChallengeableNow && quest.QuestOpenItems.Any());
                icon.QuestType = QuestType.DayOfWeek;
                icon.Id = quest.DayOfWeekQuestId;

                icon.IconButton.OnClick(_ => {
                    PageModel.currentDayOfWeekQuest.Value = quest;
                    PageModel.SelectedQuestType = QuestType.DayOfWeek;
                    ChangeViewLayer(QuestType.DayOfWeek);
                    listPanel._iconList.Select(icon.GetIconKey());
                });
                list.Add(icon);
            }
            return list;
        }

        /// <summary>
        /// Lists opened dungeon quests followed by one trailing entry, or sets the empty-state text
        /// when none are open. It also asks the page model to show its dungeon confirm dialog on
        /// every build.
        /// </summary>
        async Task<List<QuestIconBase>> MakeDungeonQuestIconList() {
            var icons = new List<QuestIconBase>();
            var original = QuestComponentPrefabCache.Instance.QuestBanner;

            var dungeonQuests = GeServerAgent.ServerProvider.Model.Dungeon.GetOpenedDungeonQuests();
            var floorNumber = GeServerAgent.ServerProvider.Model.Dungeon.GetCurrentFloorNumber();
            PageModel.ShowDungeonConfirmDialog();

            if (dungeonQuests.Any()) {
                foreach (var quest in dungeonQuests) {
                    Config.BannerImageConfig.BannerType bType = Config.BannerImageConfig.BannerType.Dungeon;
                    var banner = BannerImageSetting.CreateInstance(bType, quest.ResourceId);

                    var icon = UnityEngine.Object.Instantiate(original);
                    icon.UseWideFrameOnSelect = true;
                    // The dungeon banner goes onto the button's image rather than icon.Banner.
                    banner.SetQuestBannerImage(icon.IconButton.image);
                    icon.Id = quest.DungeonQuestId;

                    icon.IconButton.OnClick(_ => {
                        PageModel.currentDungeonQuest.Value = quest;
                        listPanel._iconList.Select(icon.GetIconKey());
                        PageModel.SelectedQuestType = QuestType.Dungeon;
                        ChangeViewLayer(QuestType.Dungeon);
                    });

                    icons.Add(icon);
                }

                // The trailing entry shows the next unopened dungeon with its open condition as a
                // blocker, or the end-of-content message when there is no next dungeon.
                var lastDungeonQuest = dungeonQuests.LastOrDefault();
                var nextDungeonQuest = GeServerAgent.ServerProvider.Model.Dungeon.GetNextUnOpenDungeon(lastDungeonQuest);

                var mayBeOver = UnityEngine.Object.Instantiate(original);
                if (nextDungeonQuest != null) {
                    Config.BannerImageConfig.BannerType bType = Config.BannerImageConfig.BannerType.Dungeon;
                    var nextBanner = BannerImageSetting.CreateInstance(bType, nextDungeonQuest.ResourceId);
                    nextBanner.SetQuestBannerImage(mayBeOver.IconButton.image);
                    mayBeOver.ActiveBlocker(DungeonService.Instance.GetOpenConditionDescription(nextDungeonQuest));
                }else {
                    mayBeOver.ActiveMessage("※現在公開中の内容はここまでです");
                }
                icons.Add(mayBeOver);
            }
            else {
                // A new empty entity is passed as the starting point to find the first dungeon.
                // The text set here is made visible by SetIcon because the returned list is empty.
                var nextDungeonQuest = GeServerAgent.ServerProvider.Model.Dungeon.GetNextUnOpenDungeon(new DungeonQuestEntity());
                this.listPanel.PanelDungeonEmptyText.text = DungeonService.Instance.GetOpenConditionDescription(nextDungeonQuest, true);
            }

            return icons;
        }

        #endregion  Make IconList

        #region Other TermsofUse Icons

        /// <summary>
        /// Combines event banners with a progress banner for this area that opens its
        /// highest-numbered challengeable zone. With 3 event icons, eventQuestCount is 3 and the
        /// banner is inserted at index 3, after them; with no event icons the banner is left out.
        /// </summary>
        async Task<List<QuestIconBase>> MakeRecommendIconList(AreaEntity area) {
            var list = new List<QuestIconBase>();
            var zone = area.FindChallengeableZones(PageModel.Difficulty).OrderByDescending(a => a.ZoneNumber).FirstOrDefault();

            var icon = GameObject.Instantiate(CurrentlyProgressBanner);
            icon.UseWideFrameOnSelect = true;
            icon.Id = area.Id;
            icon.IconButton.OnClick(_ => {
                PageModel.SelectedQuestType = QuestType.Area;
                this.listPanel._iconList.Select(icon.Id.ToString());
                PageModel.SetArea(area);
                PageModel.currentAreaZone.Value = zone;
                // Unlike area icons, this banner goes straight to the stage list for the stored
                // zone instead of the QuestMap layer.
                this.SceneModel.View.LayerFlag = ViewLayerFlagName.QuestStageList;
                listPanel._iconList.Select(icon.GetIconKey());
            });

            eventQuestCount = 0;
            list.AddRange(await MakeEventQuestIconList());
            if (eventQuestCount != 0) {
                list.Insert(eventQuestCount, icon);
            }
            return list;
        }
        #endregion

        /// <summary>
        /// Maps a quest type to the layer it opens: Area opens the map, Raid opens the raid layer,
        /// and the other listed types open the stage list. The scene type is then updated for the
        /// same quest type.
        /// </summary>
        void ChangeViewLayer(QuestType layerType) {

            switch (layerType) {
                case QuestType.Area:
                    this.SceneModel.View.LayerFlag = ViewLayerFlagName.QuestMap;
                    break;
                case QuestType.Event:
                case QuestType.Dungeon:
                case QuestType.DayOfWeek:
                case QuestType.ReprintRegular:
                    this.SceneModel.View.LayerFlag = ViewLayerFlagName.QuestStageList;
                    break;
                case QuestType.Raid:
                    this.SceneModel.View.LayerFlag = ViewLayerFlagName.QuestRaid;
                    break;
            }
            UpdateMySceneType(layerType);
        }

        /// <summary>
        /// Only Area, Dungeon, Raid and ReprintRegular have their own scene types; Event and
        /// DayOfWeek fall back to QuestMenu.
        /// </summary>
        void UpdateMySceneType(QuestType layerType) {
            switch (layerType) {
                case QuestType.Area:
                    _mySceneType = UiSceneType.QuestAreaStageSelect;
                    break;
                case QuestType.Dungeon:
                    _mySceneType = UiSceneType.QuestDungeon;
                    break;
                case QuestType.Raid:
                    _mySceneType = UiSceneType.QuestRaid;
                    break;
                case QuestType.ReprintRegular:
                    _mySceneType = UiSceneType.QuestRegularReprint;
                    break;
                default:
                    _mySceneType = UiSceneType.QuestMenu;
                    break;
            }
        }
        #endregion ViewLayerOverride

        #region
        /// <summary>
        /// Sets an image to opaque white.
        /// </summary>
        private Action<Image> ColorIn = (Image image) =>{
            image.color = new Color(1f, 1f, 1.0f, 1.0f);
        };
        #endregion

    }

}
