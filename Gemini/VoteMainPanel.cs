/*
 * Main panel of the vote page. OnDeploy sets the scale, the ranking button label and its click
 * handler. InitializeTab builds one tab per current vote section, keyed by section id. Initialize
 * loads per-section contents from the page model and shows the first section. Tab clicks go
 * through SwitchTab, which hides the previous layer, reuses or lazily builds the new section's
 * layer, and refreshes the background and ticket display. InitializeTab must run before Initialize
 * or SwitchTab, since both use TabMenu and _tabMenuPanel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using Gemini.Vote;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Vote;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class VoteMainPanel : DeployableComponentBase
    {
        public override bool UseFrameWindow => false;
        
        private TabMenuPanel _tabMenuPanel;
        private VotePageTabMenuModel TabMenu { get; set; }
        
        /// <summary>
        /// Maps section id to its deployed layer. Only MakeNewSectionLayer fills it, so a tab's
        /// layer is built the first time that tab is shown and reused afterwards.
        /// </summary>
        private Dictionary<long, VoteSectionLayer> sectionLayer = new Dictionary<long, VoteSectionLayer>();
        /// <summary>
        /// Each section entity with its content set, as returned by the page model's
        /// RegisterContents. The whole map is replaced on each Initialize.
        /// </summary>
        private Dictionary<VoteEventSectionEntity, HashSet<VoteEventSectionContentEntity>> voteContents = new Dictionary<VoteEventSectionEntity, HashSet<VoteEventSectionContentEntity>>();
        /// <summary>
        /// The selected section and its contents. It stays default, with a null key, until
        /// Initialize finds at least one section.
        /// </summary>
        KeyValuePair<VoteEventSectionEntity, HashSet<VoteEventSectionContentEntity>> currentSection;
        public Image BackgroundImage { get; set; }
        [SerializeField] private Button RankingButton;
        [SerializeField] private Text RankingButtonText;

        [SerializeField] private VoteUnitSectionLayer unitSectionLayer;
        [SerializeField] private VoteGuardianSectionLayer guardianSectionLayer;
        [SerializeField] private VoteAccessorySectionLayer accessorySectionLayer;
        [SerializeField] private VoteItemSectionLayer itemSectionLayer;
        [SerializeField] private VoteSoundSectionLayer soundSectionLayer;
        [SerializeField] private VoteMobSectionLayer mobSectionLayer;

        [SerializeField] private Image necessaryItemImage;
        [SerializeField] private Text necessaryItemPossessionQuantity;

        /// <summary>
        /// Label shown while the event's display start is still in the future; the next label is
        /// used once it has been reached.
        /// </summary>
        private readonly string RankingButtonTextForDisplayAtBefore = "暫定ランキングを表示";
        private readonly string RankingButtonTextForDisplayAtAfter = "最終結果を表示";
        /// <summary>
        /// Set by the binder and replayed when switching away from a sound section while the page
        /// model is flagged as viewing.
        /// </summary>
        private BgmSetting defaultBgmSetting;

        public void Bind(VotePageModel voteModel)
        {
        }

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }
            // Placed last among its siblings so it draws above them; InitializeTab later moves the
            // tab panel to the front of the list instead.
            gameObject.transform.SetAsLastSibling();

            var model = SceneModel.FindModel<VotePageModel>();
            
            // This local holds the current vote event, not the field with the same name, and only
            // chooses the ranking button label below.
            var currentSection = VoteEventService.Instance.GetCurrentVoteEvent();
            
            // 現在日時を取得
            var now = GeServerAgent.ServerProvider.Model.Time.NowOnServer;

            // CompareTo returning more than zero means the display start is later than the
            // server's current time.
            if (currentSection.DisplayStartAt.CompareTo(now) > 0) {
                RankingButtonText.text = RankingButtonTextForDisplayAtBefore;
            } else {
                RankingButtonText.text = RankingButtonTextForDisplayAtAfter;
            }
            
            // 投票順位ボタン押下
            RankingButton.OnClick(async _ =>
            {
                var beforeBlockerState = SceneModel.View.NonAnimationBlock;
                SceneModel.View.NonAnimationBlock = true;
                
                // Reads the field, not the local above, so the dialog opens for whichever tab is
                // selected at click time, together with the full contents map.
                await model.MakeRankDialog(this, voteContents, this.currentSection.Key.Id);
                
                SceneModel.View.NonAnimationBlock = beforeBlockerState;
            });

            // Sound icons receive this callback. The flag it sets tells SwitchTab to restore the
            // default BGM when leaving a sound tab.
            model.OnViewing = () =>
            {
                model.isViewing = true;
            };
            
            return Task.CompletedTask;
        }

        /// <summary>
        ///     投票セクションのタブを初期化します
        /// </summary>
        /// <param name="parent">配置先コンポーネント</param>
        /// <param name="deployer">デプロイ先</param>
        /// <returns>タスク</returns>
        public async Task InitializeTab(Transform parent, IDeployerComponent deployer)
        {
            // 操作可能な投票セクションを取得
            var sections = VoteEventService.Instance.GetCurrentVoteEventSection();
            // With no sections, no tab panel is built and TabMenu and _tabMenuPanel stay unset.
            if (sections == null)
            {
                return;
            }

            var sectionNameDict = new Dictionary<long, string>();
            foreach (var section in sections)
            {
                // Dictionary.Add throws if two sections share an id.
                sectionNameDict.Add(section.Id, section.SectionName);
            }

            // 配置位置を指定
            var layout = new LayoutOption
            {
                MarginTop = -6,
                MarginLeft = 13
            };
            TabMenu = new VotePageTabMenuModel(sectionNameDict);
            _tabMenuPanel = await SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.DeployTabMenuPanel(this, layout, parent);
            
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                // Wide screens move the tab panel to a fixed offset that matches the panel's
                // wide-screen scaling.
                ScreenUtil.SetPosition(_tabMenuPanel.gameObject, new Vector3(-493f, 3f, 0f));
            }
            
            // Moved first so it draws beneath the section content deployed after it.
            _tabMenuPanel.transform.SetAsFirstSibling();
            _tabMenuPanel.Initialize(TabMenu);
            _tabMenuPanel.SetSceneFlag(SceneFlag.Vote);
            // The clicked tab index is mapped back to a section id inside SwitchTab.
            TabMenu.OnTabClick = async tabIndex => { await SwitchTab(tabIndex, deployer); };
        }

        public void SetDefaultBgmSetting(BgmSetting bgmSetting)
        {
            defaultBgmSetting = bgmSetting;
        }

        /// <summary>
        ///     投票タブを切り替えます
        /// </summary>
        /// <param name="tabIndex">切り替え先タブのインデックス</param>
        /// <param name="deployer">デプロイ先</param>
        /// <returns>タスク</returns>
        private async Task SwitchTab(int tabIndex, IDeployerComponent deployer)
        {
            var beforeBlockerState = SceneModel.View.NonAnimationBlock;
            SceneModel.View.NonAnimationBlock = true;
            
            var tabType = TabMenu.GetTabType(tabIndex);
            // An unknown index restores the blocker and leaves the selected tab as it was.
            if (!tabType.HasValue)
            {
                SceneModel.View.NonAnimationBlock = beforeBlockerState;
                return;
            }

            _tabMenuPanel.SetActiveTab(tabIndex);
            TabMenu.CurrentTab = tabType.Value;

            // タブ切り替え後の現在の投票セクション
            currentSection = voteContents.First(section => section.Key.Id == tabType);
            
            // Finds the previously selected section through TabMenu.BeforeTab. First throws if no
            // entry matches, and so does the lookup just above for the new tab.
            var beforeSectionType = voteContents.First(section => section.Key.Id == TabMenu.BeforeTab);

            var vm = SceneModel.FindModel<VotePageModel>();
            
            // Leaving a sound section after something was viewed there replays the default BGM, if
            // one was set, and clears the flag so the next switch does not replay it again.
            if (beforeSectionType.Key.SectionType == VoteSectionType.Sound && vm.isViewing)
            {
                defaultBgmSetting?.Play();
                vm.isViewing = false;
            }
            
            // 前回選択中の投票セクションの表示を更新
            sectionLayer[TabMenu.BeforeTab].gameObject.SetActive(false);
            // A cached layer has its mask re-applied (the result message once results are
            // announced) and is shown again. Otherwise a new layer is built and cached.
            if (sectionLayer.ContainsKey(tabType.Value))
            {
                sectionLayer[tabType.Value].SetMask();
                sectionLayer[tabType.Value].gameObject.SetActive(true);
            }
            else
            {
                await MakeNewSectionLayer(currentSection.Key, currentSection.Value, deployer);
            }

            // Refreshed after the layer so the background and ticket follow the new
            // currentSection.
            await SetBackGround();
            SetTicket(currentSection.Key.Id);

            SceneModel.View.NonAnimationBlock = beforeBlockerState;
        }

        /// <summary>
        ///     初期化を行います
        /// </summary>
        /// <param name="deployer">デプロイ先</param>
        /// <returns>タスク</returns>
        public async Task Initialize(IDeployerComponent deployer)
        {
            // Contents are reloaded on every call, replacing any earlier map.
            voteContents = await SceneModel.FindModel<VotePageModel>().RegisterContents();
            
            // Empty contents leave nothing selected, build no layer, and keep the background and
            // ticket as they were.
            if (!voteContents.Any())
            {
                return;
            }
            
            // The dictionary's first entry is paired with tab index 0.
            currentSection = voteContents.First();
            _tabMenuPanel.SetActiveTab(0);
            TabMenu.CurrentTab = currentSection.Key.Id;
            await SetBackGround();
            SetTicket(currentSection.Key.Id);
            // OnLeavePage clears sectionLayer, so each re-entry builds this first layer again.
            await MakeNewSectionLayer(currentSection.Key, currentSection.Value, deployer);
        }

        /// <summary>
        ///     ページ離脱時に呼び出されます
        /// </summary>
        public void OnLeavePage()
        {
            // Resets the tab highlight and forgets the cached layers and contents, so the next
            // Initialize starts again from the first section.
            _tabMenuPanel.SetActiveTab(0);
            sectionLayer.Clear();

            voteContents.Clear();
        }

        private void SetTicket(long sectionId)
        {
            var ticket = VoteEventService.Instance.GetTicketBySectionId(sectionId);

            // A section without a ticket leaves the icon and quantity showing whatever they showed
            // before.
            if (ticket == null)
            {
                return;
            }
            
            ItemUtil.LoadItemImage(necessaryItemImage, ticket);
            necessaryItemPossessionQuantity.text = ticket.Quantity.ToString();
            necessaryItemImage.gameObject.SetActive(true);
            necessaryItemPossessionQuantity.gameObject.SetActive(true);
        }

        private async Task SetBackGround()
        {
            // An empty resource id hides the background. A sprite already named after the same id
            // is kept to avoid loading it again.
            if (!string.IsNullOrEmpty(currentSection.Key.BackgroundResouceId))
            {
                if (BackgroundImage.sprite != null && BackgroundImage.sprite.name == currentSection.Key.BackgroundResouceId)
                {
                    return;
                }

                BackgroundImage.sprite = await BackgroundImageSetting.CreateInstance(currentSection.Key.BackgroundResouceId ?? "").Load();
                BackgroundImage.enabled = true;
                return;
            }

            BackgroundImage.enabled = false;
        }

        /// <summary>
        /// Picks a layer prefab by section type and deploys it under this panel. A type not listed
        /// deploys nothing and is not cached, so a later switch to it tries again.
        /// </summary>
        private async Task MakeNewSectionLayer(VoteEventSectionEntity section, HashSet<VoteEventSectionContentEntity> contents, IDeployerComponent deployer)
        {
            VoteSectionLayer deployComponent = null;
            var layoutOption = new LayoutOption();
            switch (section.SectionType)
            {
                // ユニット
                case VoteSectionType.Unit:
                {
                    deployComponent = await Deploy(unitSectionLayer, deployer, layoutOption, transform);
                    break;
                }
                // ガーディアン
                case VoteSectionType.Guardian:
                {
                    deployComponent = await Deploy(guardianSectionLayer, deployer, layoutOption, transform);
                    break;
                }
                // アクセサリ
                case VoteSectionType.Accessory:
                {
                    deployComponent = await Deploy(accessorySectionLayer, deployer, layoutOption, transform);
                    break;
                }
                // アイテム
                case VoteSectionType.Item:
                {
                    deployComponent = await Deploy(itemSectionLayer, deployer, layoutOption, transform);
                    break;
                }
                // サウンド
                case VoteSectionType.Sound:
                {
                    deployComponent = await Deploy(soundSectionLayer, deployer, layoutOption, transform);
                    break;
                }
                // モブ
                case VoteSectionType.Mob:
                {
                    deployComponent = await Deploy(mobSectionLayer, deployer, layoutOption, transform);
                    break;
                }
            }

            if (deployComponent != null)
            {
                // SwitchTab calls this only for ids not yet cached; Dictionary.Add would throw on
                // a repeat.
                sectionLayer.Add(section.Id, deployComponent);
                // SetTicket is passed in so the layer can refresh the ticket count for a section
                // id.
                deployComponent.Initialize(contents, section, SceneModel, SetTicket);
            }
        }

        public override void OnUndeploy()
        {
        }
    }
}
