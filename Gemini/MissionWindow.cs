/*
 * Shows missions in six category tabs, each with its own scroll view, and lets the player claim
 * one reward or all finished rewards in the current tab. InitTab has to run before Refresh or
 * SetTabIndex, because tabs maps each category to its scroll and tab icon, and GetScroll yields
 * null until it runs. Refresh synchronises server time, rebuilds every panel from MissionService,
 * marks tabs that hold finished missions and puts an empty-text clone in tabs with no panels. A
 * claim goes through MissionService and then ShowNotificationDialog, whose OK handler reloads
 * missions and home parameters and calls Refresh again. currentType, set by SetTabIndex, picks the
 * category that the claim-all button reads and acts on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Mission;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider.Model;
using Gemini.PanelMission;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Time = GeServerAgent.ServerProvider.Model.Time;

namespace Gemini
{
    public class MissionWindow : DeployableComponentBase
    {
        [SerializeField]
        private Text titleText;
        [SerializeField]
        private Text emptyText;

        [SerializeField]
        private ScrollRect mainScroll;
        [SerializeField]
        private ScrollRect dailyScroll;
        [SerializeField]
        private ScrollRect weeklyScroll;
        [SerializeField]
        private ScrollRect eventScroll;
        [SerializeField]
        private ScrollRect campaignScroll;
        [SerializeField]
        private ScrollRect otherScroll;

        [SerializeField]
        private MissionPanel missionPanelPrefab;

        [SerializeField]
        private Button takeAllRewardsButton;

        [SerializeField]
        private PanelMissionNotificationDialogPanel notificationDialogPanelPrefab;

        /// <summary>
        /// Panels created by the last Refresh; GetFinishedMissions and UpdateTakeAllRewardsButton
        /// read mission states from these, so they reflect that Refresh rather than the service's
        /// current data.
        /// </summary>
        private List<MissionPanel> missionPanels = new List<MissionPanel>();
        private List<Tab> tabs = new List<Tab>();
        /// <summary>
        /// Clones of emptyText placed in empty tabs, kept so the next Refresh can destroy them
        /// before it checks again.
        /// </summary>
        private List<GameObject> emptyTextCopies = new List<GameObject>();

        /// <summary>
        /// Category of the selected tab, written only by SetTabIndex.
        /// </summary>
        private MissionCategoryType currentType;

        public override bool UseFrameWindow => true;

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // On screens wider than 16:9 the window is scaled and moved by a fixed offset.
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                ScreenUtil.SetPosition(gameObject, new Vector2(46, 0));
            }

            // currentType is read when the button is clicked, so the claim covers the tab shown at
            // that moment, not the tab shown at deploy time.
            takeAllRewardsButton.OnClick(async _ =>
                await TakeAllRewards(GetFinishedMissions(currentType)));

            UpdateTakeAllRewardsButton();

            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }

        public void InitTab(TabMenuPanel tabMenuPanel)
        {
            // Each tab's index equals its list position and its TabPanels slot; SetTabIndex
            // depends on this because it both compares t.index and indexes tabs[tabIndex].
            tabs.Add(new Tab(0, "メインミッション", MissionCategoryType.Main, mainScroll, tabMenuPanel.TabPanels[0]));
            tabs.Add(new Tab(1, "デイリーミッション", MissionCategoryType.Daily, dailyScroll, tabMenuPanel.TabPanels[1]));
            tabs.Add(new Tab(2, "ウィークリーミッション", MissionCategoryType.Weekly, weeklyScroll, tabMenuPanel.TabPanels[2]));
            tabs.Add(new Tab(3, "イベントミッション", MissionCategoryType.Event, eventScroll, tabMenuPanel.TabPanels[3]));
            tabs.Add(new Tab(4, "キャンペーンミッション", MissionCategoryType.Campaign, campaignScroll, tabMenuPanel.TabPanels[4]));
            tabs.Add(new Tab(5, "その他ミッション", MissionCategoryType.Others, otherScroll, tabMenuPanel.TabPanels[5]));

            // Selecting tab 0 shows only mainScroll and sets currentType to Main.
            SetTabIndex(0);
        }

        public async Task Refresh()
        {
            // Server time is synchronised first so that IsWithinThePeriod compares against a fresh
            // NowOnServer.
            await Time.Synchoronize();

            // Old panels and empty-text clones are destroyed so that repeated calls do not stack
            // copies.
            foreach (var item in missionPanels)
            {
                GameObject.Destroy(item.gameObject);
            }
            missionPanels.Clear();

            foreach (var item in emptyTextCopies)
            {
                GameObject.Destroy(item);
            }
            emptyTextCopies.Clear();

            // Every notice icon is cleared here; the loop below turns one back on for each
            // category with a finished mission.
            foreach (var item in tabs)
            {
                item.tabIcon.ShowNoticeIcon(false);
            }

            // Missions must be in period and visible, then Comparer orders them finished before
            // started, with ties broken by MissionId. For example, started 3, finished 7 and
            // finished 2 come out as 2, 7, 3.
            foreach (var item in MissionService.Instance.GetAllMissions()
                .Where(m => IsWithinThePeriod(m))
                .Where(m => IsVisible(m))
                .Select(m => m)
                .OrderBy(m => m, new Comparer()))
            {
                var scroll = GetScroll(item.Category);
                // A category with no matching tab gets no panel.
                if (scroll == null)
                {
                    continue;
                }

                MissionPanel missionPanel = GameObject.Instantiate(missionPanelPrefab, scroll.content);

                // TakeReward and Challenge are passed as callbacks, so the panel's buttons lead
                // back to this window.
                missionPanel.Initialize(SceneModel, item, TakeReward, Challenge);

                missionPanels.Add(missionPanel);

                if (item.State == MissionState.Finished)
                {
                    ShowNoticeIcon(item.Category);
                }
            }

            // Each category whose content has no children gets an emptyText clone parented to the
            // scroll itself, not to content, so the clone does not add to content's child count.
            foreach (var category in new[] { MissionCategoryType.Main, MissionCategoryType.Daily, MissionCategoryType.Weekly, MissionCategoryType.Event, MissionCategoryType.Campaign, MissionCategoryType.Others })
            {
                var scroll = GetScroll(category);
                if (scroll.content.childCount <= 0)
                {
                    var emptyTextCopy = Instantiate(emptyText, scroll.transform).gameObject;
                    emptyTextCopy.SetActive(true);
                    emptyTextCopies.Add(emptyTextCopy);
                }
            }

            // Button state is recomputed against the rebuilt panels.
            UpdateTakeAllRewardsButton();
        }

        private List<MissionEntity> GetFinishedMissions(MissionCategoryType category)
        {
            return missionPanels.Select(p => p.Mission)
                                .Where(m => m.Category == category && m.State == MissionState.Finished).ToList();
        }

        public void UpdateTakeAllRewardsButton()
        {
            // The button is interactable only when the selected tab holds at least one finished
            // mission.
            var isActive = missionPanels.Any(p => p.Mission.Category == currentType && p.Mission.State == MissionState.Finished);

            takeAllRewardsButton.SetInteractable(CommonButtonUtility.ButtonColor.Red, isActive);
        }

        private bool IsVisible(MissionEntity m)
        {
            // Only Counter missions that are started or finished are listed; received and expired
            // ones drop out.
            return m.AchievementTimingType == MissionAchievementTimingType.Counter &&
                (m.State == MissionState.Started || m.State == MissionState.Finished);
        }

        private bool IsWithinThePeriod(MissionEntity m)
        {
            // A finished mission skips the period check, so it stays listed after EndAt has
            // passed.
            if (m.State == MissionState.Finished)
            {
                return true;
            }

            var now = Time.NowOnServer;
            // Both bounds are exclusive: StartAt must be strictly before now and EndAt strictly
            // after it.
            return m.StartAt.CompareTo(now) == -1 && m.EndAt.CompareTo(now) == 1;
        }

        private class Tab
        {
            public int index;
            public string title;
            public MissionCategoryType category;
            public ScrollRect scroll;
            public TabMenuTabIcon tabIcon;

            public Tab(int index, string title, MissionCategoryType category, ScrollRect scroll, TabMenuTabIcon tabIcon)
            {
                this.index = index;
                this.title = title;
                this.category = category;
                this.scroll = scroll;
                this.tabIcon = tabIcon;
            }
        }

        /// <summary>
        /// Orders missions first by state rank, then by ascending MissionId.
        /// </summary>
        private class Comparer : IComparer<MissionEntity>
        {
            public int Compare(MissionEntity left, MissionEntity right)
            {
                int stateComp = StateOrder(left.State).CompareTo(StateOrder(right.State));
                return stateComp != 0 ? stateComp : left.MissionId.CompareTo(right.MissionId);
            }

            /// <summary>
            /// Finished ranks 0 and Started ranks 1; every other state ranks 255 and so sorts last.
            /// </summary>
            private int StateOrder(MissionState state)
            {
                switch (state)
                {
                    case MissionState.Finished:
                        {
                            return 0;
                        }

                    case MissionState.Started:
                        {
                            return 1;
                        }

                    case MissionState.Received:
                        {
                            return 255;
                        }

                    case MissionState.Expired:
                        {
                            return 255;
                        }

                    default:
                        {
                            return 255;
                        }
                }
            }
        }

        private ScrollRect GetScroll(MissionCategoryType category)
        {
            // Returns the first tab's scroll for the category, or null when no tab matches.
            return tabs.FirstOrDefault(t => t.category == category)?.scroll;
        }

        public void SetTabIndex(int tabIndex)
        {
            foreach (var t in tabs)
            {
                // Every scroll is hidden except the one whose index matches; an out-of-range index
                // hides them all and leaves the title and currentType unchanged.
                t.scroll.gameObject.SetActive(t.index == tabIndex);
            }

            if (0 <= tabIndex && tabIndex < tabs.Count)
            {
                titleText.text = tabs[tabIndex].title;
                currentType = tabs[tabIndex].category;
            }

            UpdateTakeAllRewardsButton();
        }

        private void ShowNoticeIcon(MissionCategoryType category)
        {
            var tab = tabs.FirstOrDefault(t => t.category == category);
            if (tab == null)
            {
                return;
            }

            tab.tabIcon.ShowNoticeIcon(true);
        }

        private async Task TakeAllRewards(List<MissionEntity> missionList)
        {
            try
            {
                // The list is filtered to finished missions again; if none remain, a message
                // dialog is shown and no server request is sent.
                missionList = missionList.Where(x => x.State == MissionState.Finished).ToList();

                if (missionList.Count <= 0)
                {
                    SceneModel.View.ShowMessageDialog("確認", "受け取るアイテムがありません。");
                    return;
                }

                // One batched request claims every reward; the returned states are checked only
                // after the notification dialog is closed.
                var itemReceiveStates = await MissionService.Instance.TakeRewardsChunk(missionList.Select(it => it.MissionId).ToList());

                await ShowNotificationDialog(missionList, async () =>
                {
                    // Input stays blocked while missions, home parameters and panels reload.
                    SceneModel.View.Block = true;

                    await MissionService.Instance.Update();

                    await SceneModel.FindModel<HomeModel>().ReloadParameterAsync();
                    await Refresh();

                    SceneModel.View.Block = false;

                    // The expired and friend-point texts are concatenated, so both can appear in
                    // one dialog; no dialog is shown when neither state occurs.
                    var message = "";
                    message += itemReceiveStates.Any(it => it == ItemReceiveState.Expired) ? "アイテムの受け取り期限を過ぎている為、\n受け取る事ができなかったアイテムがあります" : "";
                    message += itemReceiveStates.Any(it => it == ItemReceiveState.FriendPointExceed) ? "フレンドポイントが上限を超えるため受け取れませんでした" : "";

                    if (message.Length > 0)
                    {
                        // Closing the message runs Refresh once more.
                        SceneModel.View.ShowMessageDialog("確認", message, async () => await Refresh());
                    }
                });
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.Handle(e);
            }
        }

        public void TakeReward(MissionEntity e)
        {
            // Input is blocked before the claim begins and is released inside the dialog's OK
            // handler after Refresh.
            SceneModel.View.Block = true;
            // ReturnUnit().Subscribe starts the async claim from this synchronous callback; any
            // exception inside it goes to ExceptionHandler.
            Observable.ReturnUnit().Subscribe(async _ =>
            {
                try
                {
                    var itemReceiveState = await MissionService.Instance.TakeReward(e.MissionId);

                    var missions = new List<MissionEntity>();
                    missions.Add(e);

                    await ShowNotificationDialog(missions, async () =>
                    {
                        SceneModel.View.Block = true;

                        await MissionService.Instance.Update();

                        await SceneModel.FindModel<HomeModel>().ReloadParameterAsync();
                        await Refresh();

                        SceneModel.View.Block = false;

                        if (itemReceiveState == ItemReceiveState.FriendPointExceed
                        || itemReceiveState == ItemReceiveState.Expired)
                        {
                            // Only one message is shown: the friend-point text when that state
                            // occurs, otherwise the expired text.
                            var message = itemReceiveState == ItemReceiveState.FriendPointExceed ? "フレンドポイントが上限を超えるため受け取れませんでした" : "アイテムの受け取り期限を過ぎている為、\n受け取る事ができなかったアイテムがあります";
                            SceneModel.View.ShowMessageDialog("確認", message, async () =>
                            {
                                await Refresh();
                            });
                        }
                    });
                }
                catch (Exception ex)
                {
                    ExceptionHandler.Instance.Handle(ex);
                }
            });
        }

        public void Challenge(MissionEntity e)
        {
            // The challenge load for this mission is started from the subscription, and this
            // method does not wait for it.
            Observable.ReturnUnit().Subscribe(async _ => await SceneModel.Loader.LoadForMissionChallgeAsync(SceneModel, e));
        }

        private async Task ShowNotificationDialog(List<MissionEntity> missions, Func<Task> onClose)
        {
            {
                // The home character unit's mission voice plays before the dialog opens.
                var model = SceneModel.FindModel<HomeModel>();

                VoiceSetting.CreateInstance(
                    unitId: model.CharacterUnitId.ToString(),
                    voiceType: VoiceType.MissionSet).PlayVoice();
            }

            // The dialog is deployed under this window's parent, not inside the window.
            var notificationDialog = await notificationDialogPanelPrefab.Deploy(notificationDialogPanelPrefab, this, new LayoutOption(), transform.parent);

            notificationDialog.AddReward(missions);
            // OK awaits onClose fully, including its Refresh, before the dialog is undeployed.
            notificationDialog.OnClickOK = async () =>
            {
                if (onClose != null)
                {
                    await onClose();
                }

                notificationDialog.Undeploy(true);
            };
        }
    }
}
