/*
 * Shows the panel-mission screen: one tab per mission sheet from MissionService and, for the
 * selected sheet, either a grid of mission panels or a completed view with the sheet reward.
 * LoadPanelMission builds the tabs and selects the first one. Each tab click runs
 * LoadMissionSheet, which records currentMissionSheetId, rebuilds the panels, sets progress and
 * the receive buttons, and starts async banner and background loads. Rewards are claimed through
 * MissionService in two ways: per mission through the notification dialog, or for the whole sheet
 * through the receive button. The notification dialog's OK reloads the current sheet, and Bind
 * must have run at deploy for any button to react.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Mission;
using GeServerAgent.Model.Service;
using Gemini.Config;
using Gemini.Resource;
using Gemini.Resource.Cache;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.PanelMission
{
    public class PanelMissionDialogPanel : DialogPanelBase<PanelMissionDialog, PanelMissionDialog.ShowParameterType>
    {
        /// <summary>
        /// Prefix for background resource paths; LoadPanelBack appends the sheet's resource id, so
        /// an id "07" loads "PanelMission/07".
        /// </summary>
        public const string PanelBackImagePath = "PanelMission/";

        /// <summary>
        /// Passed to PlayUiTutorial when the panel deploys.
        /// </summary>
        private UiSceneType? MySceneType => UiSceneType.PanelMission;
        private DestinationPageType MyPageType => DestinationPageType.PanelMission;

        [SerializeField]
        private PanelMissionNotificationDialogPanel panelMissionNotificationDialogPanelPrefab;

        [SerializeField]
        private PanelMissionChallengeDialogPanel panelMissionChallengeDialogPanelPrefab;

        [SerializeField]
        private PanelMissionChallengePanelIcon panelMissionChallengePanelIconPrefab;

        [SerializeField]
        private PanelMissionTabIcon panelMissionTabIconPrefab;

        [SerializeField]
        private UnityEngine.UI.Button switchButton;

        [SerializeField]
        private UnityEngine.UI.Text titleText;

        [SerializeField]
        private UnityEngine.UI.Text progressText;

        [SerializeField]
        private ScrollRect panelMissionIconView;

        [SerializeField]
        private RectTransform panelMissionIconRoot;

        [SerializeField]
        private RectTransform panelMissionCompletedRoot;

        [SerializeField]
        private RectTransform panelMissionTabRoot;

        [SerializeField]
        private RewardIcon rewardIcon;

        [SerializeField]
        private UnityEngine.UI.Text completedRewardText;

        [SerializeField]
        private UnityEngine.UI.Button recieveButton;

        [SerializeField]
        private UnityEngine.UI.Button recieveAllButton;

        [SerializeField]
        private UnityEngine.UI.Text recieveAllButtonTxt;

        [SerializeField]
        private Image bannerImage;

        [SerializeField]
        private Image backImage;

        [SerializeField]
        private Sprite defaultPanelBackSprite;

        [SerializeField]
        private Image leftFrameImage;

        public string PanelMissionTitle
        {
            set
            {
                titleText.text = value;
            }
        }

        public string Progress
        {
            set
            {
                progressText.text = value;
            }
        }

        public override bool UseDialogFrame => false;

        /// <summary>
        /// Sheet shown now; set by LoadMissionSheet and read by the reload, by the receive-button
        /// state and by the whole-sheet reward claim.
        /// </summary>
        private long currentMissionSheetId;

        /// <summary>
        /// Subscription of the latest banner load, disposed before a new one is started.
        /// </summary>
        private IDisposable bannerLoadingDisposable;

        /// <summary>
        /// Subscription of the latest background load, handled like the banner one except when the
        /// sheet has no background id.
        /// </summary>
        private IDisposable backLoadingDisposable;

        public void LoadPanelMission()
        {
            // Only sheets the service returns as challengeable get a tab, in the order returned.
            var sheets = MissionService.Instance.GetMissionSheetsCanCallenge();
            foreach (var sheet in sheets)
            {
                this.MakeTabIcon(sheet);
            }

            // Selecting the first tab through its click handler loads that sheet; with no sheets
            // the panel stays empty.
            if (tabList.Count > 0)
            {
                tabList.First().OnClickTab();
            }
        }

        private void MakeTabIcon(MissionSheetEntity sheet)
        {
            var tabIcon = Instantiate(this.panelMissionTabIconPrefab, this.panelMissionTabRoot);
            tabIcon.SetMissionTitleText(sheet.Name);
            tabIcon.Bind();
            tabList.Add(tabIcon);

            // The handler returns early when this tab is already active, so a repeated click does
            // not rebuild the same sheet.
            tabIcon.OnClickTab = () =>
            {
                if (tabIcon.IsActive())
                {
                    return;
                }
                // Every other tab shows its off image and the clicked one hides it, which is the
                // state IsActive reads.
                foreach (var tab in tabList)
                {
                    tab.ShowButtonOffImage(tab != tabIcon);
                }

                this.LoadMissionSheet(sheet.MissionSheetId);
            };
        }

        /// <summary>
        /// Rebuilds the current sheet so that states changed by a reward claim show up.
        /// </summary>
        private void ReloadMisionSheet()
        {
            this.LoadMissionSheet(currentMissionSheetId);
        }

        private void SetRecieveButtonInteractable(bool interactable)
        {
            CommonButtonUtility.SetInteractable(recieveButton, CommonButtonUtility.ButtonColor.Red, interactable);
        }

        private void SetRecieveAllButtonInteractable(bool interactable)
        {
            CommonButtonUtility.SetInteractable(recieveAllButton, CommonButtonUtility.ButtonColor.Red, interactable);
        }

        /// <summary>
        /// The whole-sheet button is enabled only in state Completed, not Received, so an already
        /// claimed sheet reward cannot be requested again here. Receive-all needs at least one
        /// panel in Completed, which on a completed sheet is never true because no panels are
        /// built.
        /// </summary>
        private void UpdateReceiveButtonInteractable()
        {
            var sheet = MissionService.Instance.FindMissionSheet(currentMissionSheetId);
            SetRecieveButtonInteractable(sheet.State == MissionState.Completed);
            SetRecieveAllButtonInteractable(this.panels.Any(it => it.missionState == MissionState.Completed));
        }

        private void LoadMissionSheet(long missionSheetId)
        {
            currentMissionSheetId = missionSheetId;
            var sheet = MissionService.Instance.FindMissionSheet(missionSheetId);

            titleText.text = sheet.Name;

            // Panels of the previously shown sheet are destroyed first so that switching tabs does
            // not stack panels.
            foreach (var panel in panels)
            {
                Destroy(panel.gameObject);
            }
            panels.Clear();

            // Completed and Received sheets both show the completed view instead of the mission
            // grid.
            var isCompleted = sheet.State == MissionState.Completed || sheet.State == MissionState.Received;
            this.panelMissionIconView.gameObject.SetActive(!isCompleted);
            this.panelMissionCompletedRoot.gameObject.SetActive(isCompleted);

            var completedCount = 0;

            if (isCompleted)
            {
                this.completedRewardText.text = sheet.Reward?.Label;
                // A completed sheet counts every mission as done, so progress reads for example
                // 5/5.
                completedCount = sheet.MissionIds.Count;
                rewardIcon.Load(sheet.Reward);
                // Receive-all is disabled and its label outline greyed;
                // UpdateReceiveButtonInteractable below also disables it because no panels exist.
                this.recieveAllButton.interactable = false;
                foreach (var it in this.recieveAllButtonTxt.GetComponents<Outline>())
                {
                    it.effectColor = new Color(0.2160f, 0.2160f, 0.2160f, 1.0f); //灰色
                }
            }
            else
            {
                // One panel per mission id; each gets the challenge and notification dialogs as
                // callbacks and the current description mode, so an earlier switch carries over to
                // new sheets.
                foreach (var missionId in sheet.MissionIds)
                {
                    var panel = Instantiate(this.panelMissionChallengePanelIconPrefab, this.panelMissionIconRoot);
                    panel.Initialize(missionId, ShowChallengeDialog, ShowNotificationDialog);
                    panel.ChangeDescription(this.isReverse);
                    panels.Add(panel);

                    // Only missions already Received count toward progress; Completed ones still
                    // waiting for a claim do not, so 2 received and 1 completed out of 5 gives
                    // 2/5.
                    if (panel.missionState == MissionState.Received)
                    {
                        completedCount++;
                    }
                }
            }

            UpdateReceiveButtonInteractable();

            progressText.text = $"{completedCount}/{sheet.MissionIds.Count}";
            LoadBanner(sheet.BannerResourceId);
            LoadPanelBack(sheet.BackResourceId);
        }

        /// <summary>
        /// Panels of the shown sheet; rebuilt by LoadMissionSheet and read by the switch, the
        /// receive-all handler and the button state.
        /// </summary>
        private List<PanelMissionChallengePanelIcon> panels = new List<PanelMissionChallengePanelIcon>();
        /// <summary>
        /// Tabs built by LoadPanelMission; each tab's click handler walks this list to set the off
        /// images.
        /// </summary>
        private List<PanelMissionTabIcon> tabList = new List<PanelMissionTabIcon>();

        /// <summary>
        /// Description mode handed to each panel's ChangeDescription; starts true and flips on the
        /// switch button.
        /// </summary>
        private bool isReverse = true;

        /// <summary>
        ///  バナー画像預かったので、セットする
        /// </summary>
        /// <param name="resourceId"></param>
        private void LoadBanner(string resourceId)
        {
            // The previous subscription is dropped before another starts, so only one banner load
            // stays registered.
            this.bannerLoadingDisposable?.Dispose();

            // ReturnUnit emits at once on subscribe, so the async lambda starts immediately and
            // this method returns without waiting for the image.
            this.bannerLoadingDisposable = Observable.ReturnUnit().Subscribe(async _ =>
            {
                // バナー画像をロードしてセットする
                var loadedImage = await BannerImageSetting.CreateInstance(BannerImageConfig.BannerType.PanelMission, resourceId, ImageSettingBase.LoadingType.AssetBundle).Load(true);

                // Unity's null check also catches the image having been destroyed while the load
                // was awaited, and a failed load leaves the old sprite in place.
                if (bannerImage != null && loadedImage != null)
                {
                    this.bannerImage.sprite = loadedImage;
                    this.bannerImage.SetNativeSize();
                }
            });
        }

        /// <summary>
        /// 背景画像預かったので、セットする
        /// </summary>
        /// <param name="resourceId"></param>
        private void LoadPanelBack(string resourceId)
        {
            // A sheet without a background uses the serialized default sprite and starts no load.
            if (String.IsNullOrEmpty(resourceId))
            {
                this.backImage.sprite = this.defaultPanelBackSprite;
                return;
            }

            if (this.backLoadingDisposable != null)
            {
                this.backLoadingDisposable.Dispose();
            }

            this.backLoadingDisposable = Observable.ReturnUnit().Subscribe(async _ =>
            {
                var loadedImage = await BackgroundImageSetting.CreateInstance(PanelBackImagePath + resourceId).Load(true);

                // Same destroyed-or-failed guard as the banner; there is no native-size call, so
                // the background keeps its layout size.
                if (this.backImage != null && loadedImage != null)
                {
                    this.backImage.sprite = loadedImage;
                }
            });
        }

        /// <summary>
        /// Single-mission entry handed to each panel as a callback; it wraps the mission in a list.
        /// </summary>
        private async Task ShowNotificationDialog(MissionEntity mission)
        {
            await ShowNotificationDialog(new List<MissionEntity> { mission });
        }

        /// <summary>
        /// Claims the rewards of the given missions in one request and then shows the notification
        /// dialog: with one mission it shows that reward, with more it lays out one icon per
        /// mission.
        /// </summary>
        private async Task ShowNotificationDialog(List<MissionEntity> missions)
        {
            try
            {
                var homeModel = SceneModel.FindModel<HomeModel>();

                // NOTE: ボイス発声
                VoiceSetting.CreateInstance(homeModel.CharacterUnitId.ToString(), VoiceType.MissionClear)
                .PlayVoice();

                // Item states come back for the claimed rewards and are checked only after the
                // player presses OK.
                var itemReceiveStates = await MissionService.Instance.TakeRewardsChunk(missions.Select(it => it.MissionId).ToList());

                //ホーム画面フレンドレッド更新
                HomeService.Instance.UpdateAchievedPanelMissionCount();

                var notificationDialog = await panelMissionNotificationDialogPanelPrefab.Deploy(panelMissionNotificationDialogPanelPrefab, this, new LayoutOption(), this.transform as RectTransform);

                if (missions.Count == 1)
                {
                    notificationDialog.SetReward(missions[0].Reward);
                }
                else
                {
                    notificationDialog.AddReward(missions);
                }

                // On OK, the home data and the current sheet are refreshed before the dialog
                // closes. Any expired or over-limit items are then reported in a single message,
                // with the two texts joined when both occur.
                notificationDialog.OnClickOK = async () =>
                {
                    homeModel.RefreshSpecialFrame();

                    this.ReloadMisionSheet();
                    await homeModel.ReloadParameterAsync();

                    notificationDialog.Undeploy(true);

                    string errorTextItem = itemReceiveStates.Any(it => it == ItemReceiveState.ExpireDateExceeded) ? "アイテムの受け取り期限を過ぎている為、\n受け取る事ができなかったアイテムがあります" : "";
                    errorTextItem += itemReceiveStates.Any(it => it == ItemReceiveState.ItemNumberExceeded) ? "フレンドポイントが上限を超えるため受け取れませんでした" : "";

                    if (errorTextItem.Length > 0)
                    {
                        this.SceneModel.View.ShowMessageDialog("確認",
                            errorTextItem);
                    }
                };
            }
            catch (Exception ex)
            {
                // Errors from the voice, the claim or the dialog deploy end here; the OK handler
                // runs later and lies outside this try.
                SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(ex);
            }
        }

        /// <summary>
        /// Shows a mission's name, description and reward. OK starts loading the challenge for that
        /// mission and closes the dialog without waiting for the load; Cancel only closes it.
        /// </summary>
        private async Task ShowChallengeDialog(MissionEntity mission)
        {
            var challengeDialog = await panelMissionChallengeDialogPanelPrefab.Deploy(panelMissionChallengeDialogPanelPrefab, this, new LayoutOption(), this.transform as RectTransform);

            challengeDialog.SetReward(mission.Reward);
            challengeDialog.SetMissionText(mission.Name, mission.Description);

            challengeDialog.OnClickOK = async () =>
            {
                Observable.ReturnUnit().Subscribe(async _ =>
                {
                    await this.SceneModel.Loader.LoadForMissionChallgeAsync(this.SceneModel, mission);
                });
                challengeDialog.Undeploy(true);
            };

            challengeDialog.OnClickCancel = () =>
            {
                challengeDialog.Undeploy(true);
            };
        }

        /// <summary>
        /// Flips the description mode on every panel now shown; LoadMissionSheet passes the same
        /// flag to panels it creates later.
        /// </summary>
        private void OnClickSwitch()
        {
            this.isReverse = !isReverse;
            this.panels.ForEach(p => p.ChangeDescription(this.isReverse));
        }

        private void Bind()
        {
            var homeModel = SceneModel.FindModel<HomeModel>();

            switchButton.OnClick(_ => OnClickSwitch());

            recieveButton.OnClick(_ =>
            {
                // The button is disabled before the claim so that a second tap cannot send the
                // request again.
                this.SetRecieveButtonInteractable(false);

                Action recieveFunc = async () =>
                {
                    try
                    {
                        // NOTE: ボイス発声
                        VoiceSetting.CreateInstance(homeModel.CharacterUnitId.ToString(), VoiceType.MissionClear)
                        .PlayVoice();

                        // Claims the reward of the whole current sheet; the expiry notice is shown
                        // only after the player closes the completion message.
                        var itemReceiveState = await MissionService.Instance.TakeSheetReward(currentMissionSheetId);
                        homeModel.RefreshSpecialFrame();

                        this.SceneModel.View.ShowMessageDialog("ミッションコンプリート", "報酬を獲得しました", () =>
                        {
                            if (itemReceiveState == ItemReceiveState.ExpireDateExceeded)
                            {
                                this.SceneModel.View.ShowMessageDialog("確認",
                               "アイテムの受け取り期限を過ぎている為、\n受け取る事ができなかったアイテムがあります");
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(ex);
                    }
                };
                recieveFunc();
            });

            recieveAllButton.OnClick(async _ =>
            {
                // Collects the missions of panels in state Completed and claims them together
                // through the list overload.
                var callenComplateMissionIds = this.panels.Where(p => p.missionState == MissionState.Completed).Select(p => p.mission).ToList();
                await ShowNotificationDialog(callenComplateMissionIds);
            });

            leftFrameImage.sprite = SpriteAtlasCache.Instance.CommonComponentAtlas.GetSprite("Common_Window_Frame");
        }

        /// <summary>
        /// Wires the buttons before the tutorial runs; tabs and panels come only from
        /// LoadPanelMission, which this step does not call.
        /// </summary>
        protected async override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Bind();
            await ScenarioPlayerManager.Instance.PlayUiTutorial(MySceneType, null);

        }

        /// <summary>
        /// When the panel closes, destroys the mission panels and every child under the tab root.
        /// </summary>
        protected override void OnPanelUndeploy()
        {
            foreach (var panel in this.panels)
            {
                Destroy(panel.gameObject);
            }
            this.panels.Clear();

            foreach (var tab in this.panelMissionTabRoot)
            {
                Destroy(((Transform)tab).gameObject);
            }
        }
    }
}
