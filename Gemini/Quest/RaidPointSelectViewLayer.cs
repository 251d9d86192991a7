/*
 * Shows one raid boss before sortie: its level, stand image, name, weak attribute and remaining
 * HP, plus a remaining-time or appearance-time label. Three sortie buttons pass point values 1, 2
 * and 3 to ShowNextLayer. ShowNextLayer checks the cached raid points and either opens the party
 * layer through the view layer flag or offers the recovery panel and the shop. For summoned raids
 * a half-second interval keeps the remaining time current; SetSallyButtonText creates that
 * subscription and OnLeaveViewLayer disposes it.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Service;
using GeServerAgent;
using GeServerAgent.Security;
using GeServerAgent.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Quest
{
    using Text = UnityEngine.UI.Text;
    
    public class RaidPointSelectViewLayer : PageViewLayerBase<QuestModel>
    {
        public override SceneFlag MySceneFlag => SceneFlag.Quest;
        
        public override ViewLayerFlagName MyLayerFlagName => ViewLayerFlagName.RaidPointSelect;
        
        protected override UiSceneType? MySceneType => UiSceneType.RaidPointSelect;
        
        protected override DestinationPageType MyPageType { get; }
        
        [SerializeField]
        private Image raidBackgroundImage;
        
        [SerializeField]
        private Image raidBossImage;
        
        [SerializeField]
        private Text timeLimit;
        
        [SerializeField]
        private Button joinMemberButton;
        
        [SerializeField]
        private Text level;
        
        [SerializeField]
        private Text bossName;
        
        [SerializeField]
        private Image weekAttributeType;

        [SerializeField]
        private Slider hpSlider;
        
        [SerializeField]
        private Text currentHp;
        
        [SerializeField]
        private Text maxHp;
        
        [SerializeField]
        private Button normalButton;

        [SerializeField]
        private Button threeFoldButton;

        [SerializeField]
        private Button fiveFoldButton;

        /// <summary>
        /// Prefab handed to the recovery panel when raid points are short.
        /// </summary>
        [SerializeField]
        private BattleMapStaminaRecoverPanel rpRecoverPanelPrefab;

        [SerializeField]
        private Text timeLimitIntroduction;

        [SerializeField]
        private Text normalButtonText;
        
        [SerializeField]
        private Text threeButtonText;

        [SerializeField]
        private Text fiveButtonText;
        
        [SerializeField]
        private Image summonMessage;
        
        protected override void ViewLayerBind(SceneModel model)
        {
            joinMemberButton.OnClick(_ => { ShowRaidJoinMemberDialog(PageModel.currentRaidQuest.Value); });
            // The buttons pass point values 1, 2 and 3, while their labels name 1, 3 and 5 squads.
            normalButton.OnClick(_ => { ShowNextLayer(1); });
            threeFoldButton.OnClick(_ => { ShowNextLayer(2); });
            fiveFoldButton.OnClick(_ => { ShowNextLayer(3); });
        }
        
        protected override Task OnEnterPage(bool isFirstEnter)
        {
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Holds the countdown subscription from the latest entry so that OnLeaveViewLayer can stop
        /// it; without the disposal, each entry would add another timer writing to the label.
        /// </summary>
        private IDisposable TimeLimitDisposable;

        protected override Task OnEnterViewLayer(bool isFirstEnter)
        {
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                // On screens wider than 16:9 the whole layer shrinks to three quarters of its
                // size.
                transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
            }
            PageModel.questType.Value = QuestType.RaidQuest;
            
            var raidQuest = PageModel.currentRaidQuest.Value;
            
            // currentRaid is filled from the quest only when nothing has set it yet.
            if (PageModel.currentRaid.Value == null)
            {
                PageModel.currentRaid.Value = raidQuest.Raid;
            }
            
            level.text = raidQuest.Level.ToString();
            
            // The boss image stays hidden until the lazy load completes, and then it is shown as a
            // simple image that keeps its aspect ratio.
            raidBossImage.enabled = false;
            MonsterStandImageSetting.CreateInstance(raidQuest.ResourceId, raidQuest.BossId)
                .LazyLoadTo(raidBossImage, true, image =>
                {
                    image.type = Image.Type.Simple;
                    image.preserveAspect = true;
                    image.enabled = true;
                });
            
            bossName.text = raidQuest.BossName;
            weekAttributeType.sprite = raidQuest.WeakAttribute.GetIcon();

            // Dealt damage can exceed max HP, so the remaining HP is clamped at 0. With a max of
            // 1000 and 1200 dealt, the label shows 0 and the slider is empty; with 250 dealt, it
            // shows 750 and the slider is at 0.75.
            var enableBossHp = Math.Max(0, raidQuest.EnemyMaxHp - raidQuest.DealtDamage);
            currentHp.text = $"{enableBossHp}";
            maxHp.text = raidQuest.EnemyMaxHp.ToString();
            hpSlider.value = (float)enableBossHp / raidQuest.EnemyMaxHp;

            SetSallyButtonText(raidQuest);
            
            return Task.CompletedTask;
        }

        private void SetSallyButtonText(RaidQuestEntity raidQuest)
        {
            string sallyTextTemplate;
            // Unsummoned quests show a fixed appearance duration from ExpireMinutes, reveal the
            // summon message and disable the member button; summoned quests start the countdown
            // instead.
            if(raidQuest.IsUnSummonQuest)
            {
                timeLimitIntroduction.text = "出現時間";
                summonMessage.gameObject.SetActive(true);
                sallyTextTemplate = "<size=23>召喚</size><size=19>して</size><size=23>{0}部隊</size><size=19>で</size><size=23>出撃</size>";
                var localExpireMinutes = DateTimeUtil.GetHourMinuteFromMinute(raidQuest.ExpireMinutes);
                timeLimit.text = $"{localExpireMinutes.Hour}時間{localExpireMinutes.Minutes}分";
                joinMemberButton.interactable = false;
            }
            else
            {
                timeLimitIntroduction.text = "あと";
                summonMessage.gameObject.SetActive(false);
                sallyTextTemplate = "<size=24>{0}部隊出撃</size>";
                // Recomputes the hours and minutes left from TimeLimit every 0.5 seconds.
                TimeLimitDisposable = Observable.Interval(TimeSpan.FromSeconds(0.5f))
                                                .Do(_ =>
                                                {
                                                    var hourMinute = DateTimeUtil.GetHourMinute(raidQuest.TimeLimit);
                                                    timeLimit.text = $"{hourMinute.Hour}時間{hourMinute.Minutes}分";
                                                })
                                                .Subscribe();
                joinMemberButton.interactable = true;
            }
            // The {0} in the template receives the squad count shown on each button.
            normalButtonText.text = string.Format(sallyTextTemplate, 1);
            threeButtonText.text = string.Format(sallyTextTemplate, 3);
            fiveButtonText.text = string.Format(sallyTextTemplate, 5);
        }
        
        protected override Task OnLeaveViewLayer()
        {
            TimeLimitDisposable?.Dispose();
            return Task.CompletedTask;
        }

        protected override Task OnLeavePage()
        {
            // The label is cleared when leaving the page so that a stale time is not shown on the
            // next entry.
            timeLimit.text = "";
            return Task.CompletedTask;
        }
        
        private async void ShowRaidJoinMemberDialog(RaidQuestEntity raidQuest)
        {
            // Loads the members who joined this player raid, then opens the dialog with them.
            var raidQuestJoins =
                await RaidService.Instance.LoadRaidQuestJoins(raidQuest.PlayerRaidId);
            var param = new RaidJoinMemberDialog.DialogArgs(raidQuestJoins, SceneModel);
            await RaidJoinMemberDialog.ShowDialog(param, this);
        }

        protected async Task ShowNextLayer(int selectPoint)
        {
            var homeStatus = ServerProvider.Model.Home.GetCachedHomeStatusParameter();
            // With LessUsePoint the cost is one less than the button value, so the three-fold
            // button passes 2 and costs 1. PageModel.UseRaidPoint still receives the button value.
            int realUsePoint = PageModel.currentRaidQuest.Value.LessUsePoint ? selectPoint - 1 : selectPoint;
            Action showNextAction = () =>
            {
                PageModel.SelectedQuestType = QuestType.RaidQuest;
                PageModel.UseRaidPoint = selectPoint;
                SceneModel.View.LayerFlag = ViewLayerFlagName.QuestParty;

            };
            // When the cached raid points are below the cost, the recovery panel opens. The shop
            // is loaded on the stone tab for raid points only if the panel's callback fires, and
            // this branch does not open the party layer.
            if (homeStatus.RaidPoint < realUsePoint)
            {
                var goToShop = false;
                await BattleMapStaminaRecoverPanel.ShowAsync(SceneModel, RecoveryItemType.RaidPoint,
                    rpRecoverPanelPrefab, () => { goToShop = true; }, realUsePoint);
                if (goToShop)
                {
                    await SceneModel.Loader.LoadShopAsync(SceneModel,
                        ShopTabType.Stone, ExchangeType.RaidPoint);

                }
            }
            else
            {
                showNextAction();
            }
        }
    }
}
