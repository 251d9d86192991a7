/*
 * Drives a raid event dialog. Initialize fills images, scores, item counts and the reward notice
 * from a ShowParameter. OnPanelDeploy wires every button and starts a one-second timer that counts
 * down the TimeLimit of the current raid quest, which is held by the RaidEventService singleton
 * and shared with other code. The summon button and its label both branch on that quest's state
 * and remaining time, choosing between opening a new raid, showing a shortage prompt, or going to
 * the raid point view. Button handlers read Param, and only Initialize sets it, so Initialize must
 * run before the buttons are used.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Service.ApiTask.RaidEvent;
using GeServerAgent.Security;
using GeServerAgent.Utility;
using Gemini;
using Gemini.GameEvent;
using Gemini.Raid;
using Gemini.Resource;
using Gemini.Resource.Cache;
using System;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Gemini.Raid
{
    public class RaidEventPanel : DialogPanelBase<RaidEvent, RaidEvent.ShowParameter>
    {
        [SerializeField]
        private Image mainImage;

        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private Button exchangeButton;

        [SerializeField]
        private Button detailButton;

        [SerializeField]
        private Button rewardList;

        [SerializeField]
        private Button raidList;

        [SerializeField]
        private Button eventStageButton;

        [SerializeField]
        private Button summonButton;

        [SerializeField]
        private Text summonButtonText;

        [SerializeField]
        private GameObject gatheringItemIcon;

        [SerializeField]
        private Text gatheringItemName;

        [SerializeField]
        private Text gatheringItemQuantity;

        [SerializeField]
        private Image openItemIconImage;

        [SerializeField]
        private Text openItemQuantity;

        [SerializeField]
        private Text privateScoreLabel;

        [SerializeField]
        private Text privateScore;

        [SerializeField]
        private Image remainingBalloon;

        [SerializeField]
        private Text remainingTime;

        [SerializeField]
        private EventDetailDialog detailDialogPrefab;
        private EventDetailDialog _detailDialog;

        [SerializeField]
        private EventRaidRewardDialog eventRaidRewardDialogPrefab;
        private EventRaidRewardDialog _eventRaidRewardDialog;

        [SerializeField]
        private Image acceptableNoticeImage;

        /// <summary>
        /// Count of receivable discover-defeat rewards; together with the next field it decides
        /// whether the notice image is shown.
        /// </summary>
        private int acceptableDiscoverDefeatRewardQuantity;

        private int acceptableTotalDamageRewardQuantity;

        public override bool UseDialogFrame => false;

        /// <summary>
        /// Read from the singleton on every access, so it reflects a quest replaced after
        /// OpenRaidEventQuest without any local refresh.
        /// </summary>
        private RaidQuestEntity EventQuest => RaidEventService.Instance.CurrentRaidEventQuest;

        /// <summary>
        /// Disposed in OnPanelUndeploy; because it is also added to this component, destroying the
        /// object disposes it as well.
        /// </summary>
        private IDisposable TimeLimitDisposable;

        private RaidEvent.ShowParameter Param;

        /// <summary>
        /// Balloon fade state: progress from 0 to 1 over one second of UI time, the fade direction,
        /// and the pause in seconds before the next fade.
        /// </summary>
        private float _timter;
        private bool _fadeOut = true;
        private float _wait;

        /// <summary>
        /// Stays null until Initialize runs; the detail button ignores clicks while it is null.
        /// </summary>
        private long? eventId;

        public void Initialize(RaidEvent.ShowParameter showParameter)
        {
            var eventOverview = QuestService.Instance.GetEventOverview(showParameter.RaidEvent.EventId);
            // The image is hidden until the lazy load finishes and is then shown again; when no
            // overview exists, the image keeps its current state.
            if (eventOverview != null)
            {
                mainImage.gameObject.SetActive(false);

                (BackgroundImageSetting.CreateInstance("Event/" + eventOverview.BackGroundResourceId)).LazyLoadTo(mainImage, true, (mainImage) =>
                {
                    mainImage.gameObject.SetActive(true);
                });
            }

            eventId = showParameter.RaidEvent.EventId;

            ChangeButtonText();

            Param = showParameter;
            var raidEvent = Param.RaidEvent;

            privateScore.text = raidEvent.GetPrivateScore().ToString();
            privateScoreLabel.text = raidEvent.GetScoreLavel(true);

            var itemEntity = Param.RaidEvent.NextRaidOpenRequiredItem();
            if (itemEntity != null)
            {
                ItemUtil.LoadItemImage(openItemIconImage, itemEntity);
            }

            openItemQuantity.text = raidEvent.QuestOpenItem.Quantity.ToString();

            // For example, 0 discover rewards plus 2 damage rewards gives a sum of 2, so the
            // notice is shown; it is hidden only when the sum is 0 or below.
            acceptableNoticeImage.gameObject.SetActive(0 < showParameter.AcceptableDiscoverDefeatRewardQuantity + showParameter.AcceptableTotalDamageRewardQuantity);
            this.acceptableDiscoverDefeatRewardQuantity = showParameter.AcceptableDiscoverDefeatRewardQuantity;
            this.acceptableTotalDamageRewardQuantity = showParameter.AcceptableTotalDamageRewardQuantity;

            gatheringItemName.text = raidEvent.GatheringItem.Name;
            gatheringItemQuantity.text = raidEvent.GatheringItem.Quantity.ToString();
            SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.MakeItemIcon(gatheringItemIcon.transform,
                    raidEvent.GatheringItem, false, true, null, true).ShowItemQuantity(false);

            var eventQuest = RaidEventService.Instance.CurrentRaidEventQuest;
            // The remaining-time balloon is visible only when a current raid quest exists and it
            // still has time left.
            remainingBalloon.gameObject.SetActive(eventQuest != null && 0 < eventQuest.TimeLimit);

            summonButton.interactable = raidEvent.IsActiveEvent();
        }

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // The quest model is fetched once here and captured by every navigation handler below.
            var quest = this.SceneModel.FindModel<QuestModel>();
            closeButton.OnClick((_) =>
            {
                _parentDialog.Hide();
            });

            exchangeButton.OnClick(async _ =>
            {
                await ToExchangePage();
            });

            detailButton.OnClick(async _ =>
            {
                if (!eventId.HasValue)
                {
                    return;
                }
                // A new detail dialog is deployed on every click, and the field keeps only the
                // latest one.
                var page = await EventDetailDialog.DeployAsDialog(this.detailDialogPrefab, this);
                _detailDialog = page;
                _detailDialog.Show(new EventDetailDialog.ShowParameterType { EventId = eventId.Value });
            });

            // 受取報酬確認＆報酬受け取り
            rewardList.OnClick(async (_) =>
            {
                // The reward dialog is deployed on the first click and reused on later clicks.
                if (_eventRaidRewardDialog == null)
                {
                    var page = await eventRaidRewardDialogPrefab.Deploy(eventRaidRewardDialogPrefab, this, new LayoutOption());
                    _eventRaidRewardDialog = page;
                }

                var rewardType = RaidEventService.Instance.GetRewardTypeByRaidEvent(Param.RaidEvent, returnMax:true);

                var states = await RaidEventService.Instance.GetEventRewardState(rewardType, Param.RaidEvent.RaidEventId);

                // Only the discover-defeat count is recalculated from the server states, for
                // example three states with two receivable gives 2; the damage count keeps its
                // previous value.
                this.acceptableDiscoverDefeatRewardQuantity = states.RaidEventRewardStateList.Count(state => state.receivable);

                _eventRaidRewardDialog.Show(new EventRaidRewardDialog.ShowParameter()
                {
                    RaidEvent = Param.RaidEvent,
                    AcceptableDiscoverDefeatRewardQuantity = this.acceptableDiscoverDefeatRewardQuantity,
                    AcceptableTotalDamageRewardQuantity = this.acceptableTotalDamageRewardQuantity,
                    OnClickClose = SendRewardQuantity
                });

                _eventRaidRewardDialog.Panel.AddIcon(states);
            });

            raidList.OnClick(async (_) =>
            {
                // Inside the Quest scene, the reactive NextType switches the tab without
                // reloading; from any other scene, InitialQuestType is set before the load is
                // awaited.
                if (SceneModel.Loader.CurrentScene == SceneFlag.Quest)
                {
                    quest.NextType.Value = QuestType.EventRaid;
                }
                else
                {
                    quest.InitialQuestType = QuestType.EventRaid;
                    await this.SceneModel.Loader.Load(SceneFlag.Quest);
                }
                _parentDialog.Hide();
            });

            eventStageButton.OnClick(async (_) =>
            {
                if (SceneModel.Loader.CurrentScene == SceneFlag.Quest)
                {
                    quest.NextType.Value = QuestType.Event;
                }
                else
                {
                    quest.InitialQuestType = QuestType.Event;
                    await this.SceneModel.Loader.Load(SceneFlag.Quest);
                }
                _parentDialog.Hide();
            });

            //遺跡召喚 or レイド討伐
            summonButton.OnClick(async (_) =>
            {
                // Uses the same condition as ChangeButtonText. With no quest, no time left, or a
                // Start or Win state, it compares held against required items, so holding 3 with 5
                // required opens the shortage prompt. A Call state goes to raid point selection,
                // and any other state does nothing.
                if (EventQuest == null || 0 >= EventQuest.TimeLimit || EventQuest.State == RaidQuestStateType.Start || EventQuest.State == RaidQuestStateType.Win)
                {
                    if (Param.RaidEvent.QuestOpenItem.Quantity < Param.RaidEvent.NextRaidOpenRequiredCount())
                    {
                        ShowGatheringDialog();
                    }
                    else
                    {
                        ShowOpenDialog();
                    }
                }
                else if (EventQuest.State == RaidQuestStateType.Call)
                {
                    // The current quest is stored on the model before navigating, so the raid
                    // point view is entered with it already set.
                    quest.currentRaidQuest.Value = EventQuest;
                    if (SceneModel.Loader.CurrentScene == SceneFlag.Quest)
                    {
                        SceneModel.View.LayerFlag = ViewLayerFlagName.RaidPointSelect;
                    }
                    else
                    {
                        quest.InitialQuestType = QuestType.EventRaid;
                        await SceneModel.Loader.Load(this.SceneModel, SceneFlag.Quest, ViewLayerFlagName.RaidPointSelect);
                    }
                    _parentDialog.Hide();
                }
            });

            // Ticks every second but only while a current quest exists. Each tick lowers the
            // shared TimeLimit by one while it is positive and updates the hour and minute text.
            // The button label and the balloon are refreshed on every tick, so when TimeLimit goes
            // from 1 to 0 the balloon hides and the label switches back to summon.
            TimeLimitDisposable = Observable.Interval(TimeSpan.FromSeconds(1d))
            .Where(_ => RaidEventService.Instance.CurrentRaidEventQuest != null)
            .Do(_ =>
            {
                if (0 < RaidEventService.Instance.CurrentRaidEventQuest.TimeLimit)
                {
                    RaidEventService.Instance.CurrentRaidEventQuest.TimeLimit--;
                    var t = DateTimeUtil.GetHourMinute(RaidEventService.Instance.CurrentRaidEventQuest.TimeLimit);
                    remainingTime.text = string.Format("{0}時間{1}分", t.Hour, t.Minutes);
                }

                ChangeButtonText();
                remainingBalloon.gameObject.SetActive(0 < RaidEventService.Instance.CurrentRaidEventQuest.TimeLimit);
            })
            .Subscribe()
            .AddTo(this);
            InitBalloon();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs every frame. After any pending wait, alpha equals 1 minus progress when fading out
        /// and equals progress when fading in, since Lerp(0, 1, t) is t. Progress is clamped at 1;
        /// on reaching 1 the direction flips and progress resets. The wait is then 1 second after a
        /// fade-in completes and 0.5 seconds after a fade-out completes.
        /// </summary>
        protected void AnimationBalloon()
        {
            this.UpdateAsObservable().Subscribe(_ =>
            {
                if (_wait > 0)
                {
                    _wait -= TimeNode.UI.Delta;
                    return;
                }
                var color = remainingBalloon.material.color;
                color.a = _fadeOut ? 1f - Mathf.Lerp(0f, 1f, _timter / 1f) : Mathf.Lerp(0f, 1f, _timter / 1f);
                remainingBalloon.material.color = color;
                _timter += TimeNode.UI.Delta;
                _timter = Mathf.Clamp(_timter, 0f, 1f);
                if (_timter == 1f)
                {
                    _fadeOut = !_fadeOut;
                    _timter = 0f;
                    _wait = _fadeOut ? 1f : 0.5f;
                }
            }).AddTo(this);
        }

        /// <summary>
        /// Resets the balloon to full alpha at the start of a fade-out, with no wait.
        /// </summary>
        protected void InitBalloon()
        {
            _fadeOut = true;
            _timter = 0f;
            _wait = 0f;
            var color = remainingBalloon.material.color;
            color.a = 1f;
            remainingBalloon.material.color = color;
        }

        /// <summary>
        /// A quest that still has time left and is in a state other than Start, Win or Call leaves
        /// the label unchanged.
        /// </summary>
        protected void ChangeButtonText()
        {
            // 遺跡召喚が可能な場合
            if (EventQuest == null || 0 >= EventQuest.TimeLimit || EventQuest.State == RaidQuestStateType.Start || EventQuest.State == RaidQuestStateType.Win)
            {
                summonButtonText.text = "レイドボス召喚";
            }
            else if (EventQuest.State == RaidQuestStateType.Call)
            {
                summonButtonText.text = "レイド討伐";
            }
        }

        protected void ShowGatheringDialog()
        {
            var quest = this.SceneModel.FindModel<QuestModel>();

            var openItemName = Param.RaidEvent.QuestOpenItem.Name;
            var requiredCount = Param.RaidEvent.NextRaidOpenRequiredCount();
            var continueLabel = "確認";
            // ダイアログ発火
            var text = new FlowText();
            // The shortage is required minus held, for example 5 − 3 = 2; OK then navigates to the
            // event stage in the same way as the event stage button, and cancel does nothing.
            var shortage = Param.RaidEvent.NextRaidOpenRequiredCount() - Param.RaidEvent.QuestOpenItem.Quantity;
            text.AddTextLine($"{openItemName}が{shortage}個不足しています。", 20);
            text.AddLineFeed();
            text.AddTextLine($"イベントステージへ向かいますか？", 20);

            SceneModel.View.ShowConfirmDialog(continueLabel, text, async () =>
            {
                if (SceneModel.Loader.CurrentScene == SceneFlag.Quest)
                {
                    quest.NextType.Value = QuestType.Event;
                }
                else
                {
                    quest.InitialQuestType = QuestType.Event;
                    await SceneModel.Loader.Load(SceneFlag.Quest);
                }
                _parentDialog.Hide();
            }, () => { }, "OK", "キャンセル");
        }

        /// <summary>
        /// Previews the count after consumption as held minus required, for example 7 held and 5
        /// required shows 7 → 2. On OK, it awaits the open request and then refreshes the quantity
        /// text. It re-reads the current quest so the balloon can be shown and reset, and finally
        /// calls OpenCallBack.
        /// </summary>
        protected void ShowOpenDialog()
        {
            var openItemName = Param.RaidEvent.QuestOpenItem.Name;
            var requiredCount = Param.RaidEvent.NextRaidOpenRequiredCount();
            var continueLabel = "レイド召喚確認";
            // ダイアログ発火
            var text = new FlowText();
            text.AddTextLine($"{openItemName}を{requiredCount}個消費して", 20);
            text.AddLineFeed();
            text.AddTextLine($"レイドボスを召喚しますか？", 20);
            text.AddLineFeed();
            text.AddLineFeed();

            // 改行コードの反映が現状できないため、色の変更のみで行っている
            FlowTextPanel.OutLineData outLineData1 = new FlowTextPanel.OutLineData(new Color32(13, 26, 110, 222), new Vector2(1.0f, 1.0f));
            // The two outlines share one colour and differ in alpha (222 and 184) and offset (1.0
            // and 0.8), and they are applied to all three parts of the count line.
            FlowTextPanel.OutLineData outLineData2 = new FlowTextPanel.OutLineData(new Color32(13, 26, 110, 184), new Vector2(0.8f, 0.8f));
            var outLineDatas = new FlowTextPanel.OutLineData[] { outLineData1, outLineData2 };

            text.AddTextLine($"所持数 {Param.RaidEvent.QuestOpenItem.Quantity}個 → ", 22, outlines: outLineDatas, color: Color.white);
            text.AddTextLine((Param.RaidEvent.QuestOpenItem.Quantity - requiredCount).ToString() + "", 22, outlines: outLineDatas, color: Color.yellow);
            text.AddTextLine($"個", 22, outlines: outLineDatas, color: Color.white);

            SceneModel.View.ShowConfirmDialog(continueLabel, text, async () =>
            {
                await RaidEventService.Instance.OpenRaidEventQuest();
                openItemQuantity.text = Param.RaidEvent.QuestOpenItem.Quantity.ToString();
                var eventQuest = RaidEventService.Instance.CurrentRaidEventQuest;
                remainingBalloon.gameObject.SetActive(eventQuest != null && 0 < eventQuest.TimeLimit);
                InitBalloon();
                Param.OpenCallBack?.Invoke();
            }, () => { }, "OK", "キャンセル");
        }

        protected override void OnPanelUndeploy()
        {
            // Stops the countdown so the shared TimeLimit is no longer lowered once the panel is
            // undeployed.
            TimeLimitDisposable.Dispose();
        }

        //交換所へ移動
        protected async Task ToExchangePage()
        {
            var page = SceneModel.FindModel<ShopPageModel>();
            // Repeat events open the training ticket exchange and other events open the raid
            // ticket exchange; the dialog is hidden only after the shop load has finished.
            await SceneModel.Loader.LoadShopAsync(SceneModel, shopType: ShopTabType.Exchange, exchangeType: Param.RaidEvent.IsAgain ? ExchangeType.EventTicketTraining : ExchangeType.EventTicketRaid);

            _parentDialog.Hide();
        }

        /// <summary>
        /// The reward dialog calls this when it closes; it stores both counts and shows the notice
        /// image only when their sum is positive.
        /// </summary>
        private void SendRewardQuantity(int acceptableDiscoverDefeatRewardQuantity, int acceptableTotalDamageRewardQuantity)
        {
            this.acceptableDiscoverDefeatRewardQuantity = acceptableDiscoverDefeatRewardQuantity;
            this.acceptableTotalDamageRewardQuantity = acceptableTotalDamageRewardQuantity;
            acceptableNoticeImage.gameObject.SetActive(0 < acceptableDiscoverDefeatRewardQuantity + acceptableTotalDamageRewardQuantity);
        }
    }
}
