/*
 * Runs the gacha page. PageInit loads the current gacha data and wires the left category toggles.
 * It builds the left banner list through InitializeMenuPanel and deploys one hidden main panel per
 * gacha view setting id into the right content, plus one shared draw-button panel. It then shows a
 * panel through SwitchTab. SwitchTab is the single place that selects a banner, sets
 * PageModel.CurrentGachaViewEntity, swaps the visible panel and refreshes it. PageBind subscribes
 * to PageModel streams for tab requests, payment confirmation, list and page refreshes, and
 * tutorial hooks. Remove drops the cached references, so a following PageInit(false) rebuilds
 * everything while keeping the current view id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Gemini.Resource.Sound;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Entity.ViewModel.Money;
using GeServerAgent.Model.Entity.ViewModel.Friend;
using GeServerAgent.Model.Entity.Define;
using static Gemini.ParagraphLayout;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.ViewModel;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;
using static GeServerAgent.ServerProvider.Model;

namespace Gemini.Gacha
{
    public class GachaPageBinder : PageBinderBase<GachaPageModel, GachaPagePreloader>
    {
        /// <summary>横幅の広いスクリーンで移動したり拡縮する部分。(客室の方を拡大するので、そのために1より小さくなっている)</summary>
        private static readonly Vector3 RIGHTPANEL_SCALE_FOR_WIDE_SCREEN = new Vector3(0.8f, 0.8f, 1f);

        private const GachaTabType DefaultTabType = GachaTabType.Limited;

        /// <summary>
        /// Prefab that InitializeMenuPanel deploys into leftScrollArea each time the banner list is
        /// rebuilt.
        /// </summary>
        [SerializeField] private GachaBannerList gachaBannerListPrefab;
        [SerializeField] private RectTransform leftPanel;
        [SerializeField] private RectTransform leftScrollArea;
        /// <summary>下記rightPanel内のコンテンツの拡縮(今は1/0.8にしてる)に合わせて、rightPanelも調整されるため</summary>
        [SerializeField] private RectTransform rightPanel;
        [SerializeField] private RectTransform rightPanelContent;
        [SerializeField] private Image rightPanelBaseBackground;
        [SerializeField] private RectTransform commandPanelArea;

        [SerializeField] private GameObject leftPanelGachaTypeRootObject;
        /// <summary>
        /// Element i is bound to GachaTabType2 value i + 1, and SwitchTab indexes it with
        /// (int)GachaTabType2 - 1. The list order must therefore follow that enum starting at 1:
        /// element 0 is value 1, element 2 is value 3.
        /// </summary>
        [SerializeField] private List<Toggle> leftPanelGachaTypeToggle;

        private GachaBannerList _gachaBannerList;

        /// <summary>
        /// Main panels keyed by GachaViewSettingId. Each id gets a panel at most once per PageInit.
        /// Remove empties the map, and the old panel objects are destroyed with the rest of
        /// rightPanelContent on the next PageInit.
        /// </summary>
        private readonly HashMap<long, MainPanelBase> _mainPanelMap = new HashMap<long, MainPanelBase>(16);

        /// <summary>
        /// Panel currently shown on the right. SwitchTab assigns it by TryGetValue, so it becomes
        /// null when the selected id has no deployed panel.
        /// </summary>
        private MainPanelBase _activeMainPanel;

        private GachaTypeButtonPanel _gachaTypeButtonPanel;//ガチャ種に関わらず、1こ持てばいい

        /// <summary>
        /// Banners whose gacha has an N-hour product, filled by InitBannerIcon and cleared before
        /// each list rebuild. Both remaining-time methods read only these entries.
        /// </summary>
        private readonly Dictionary<GachaViewEntity, GachaBannerIconPanel> nHourGachaBanners = new Dictionary<GachaViewEntity, GachaBannerIconPanel>();

        /// <summary>Per-draw price of each friend-point payment whose Price is overwritten with the multi-draw total.</summary>
        private readonly Dictionary<GachaPaymentEntity, int> _unitPrices = new Dictionary<GachaPaymentEntity, int>();

        /// <summary>今どこのガチャ種を表示してるか</summary>
        private GachaTabType _gachaTabType;

        public override SceneFlag MySceneFlag => SceneFlag.Gacha;
        protected override UiSceneType? MySceneType => UiSceneType.Gacha;
        protected override DestinationPageType MyPageType => DestinationPageType.Gacha;

        #region Initialize ※遷移時に最初に呼ばれる

        /// <summary>
        /// A fresh entry always runs the full initialisation in enter mode before any tutorial UI
        /// plays.
        /// </summary>
        protected override async Task OnEnterPage(bool isFirstEnter)
        {
            GeLogger.Debug($"OnEnterPage {nameof(GachaPageBinder)}");
            await PageInit(true);
            await PlayTutorialUiScene();
        }

        /// <summary>
        /// isEnterPage picks the first tab to show: true opens a Limited-category gacha, false
        /// re-opens the current view entity after a refresh.
        /// </summary>
        public async Task PageInit(bool isEnterPage)
        {
            // Input is blocked while data loads and panels deploy. The early return just below
            // releases it when there is no gacha list.
            SceneModel.View.Block = true;

            var model = PageModel;
            model.CurrentGacha = await GeServerAgent.ServerProvider.Model.Gacha.LoadCurrentGacha();
            if (PageModel.CurrentGacha == null)
            {
                GeLogger.Warning("    PageModel.CurrentGacha is null...");
            }

            if (PageModel.CurrentGacha == null || PageModel.CurrentGacha.GetGachaList() == null)
            {
                SceneModel.View.Block = false;
                return;
            }

            // Listeners are removed first because PageInit also runs on every page refresh, and
            // without this each toggle would collect one extra listener per refresh.
            for(var i = 0; i < leftPanelGachaTypeToggle.Count; i++)
            {
                // The loop-local copy gives each listener its own category value. Toggle 1 sets
                // TabType to GachaTabType2 value 2, for example.
                var tabType = (GachaTabType2)(i+1);
                leftPanelGachaTypeToggle[i].onValueChanged.RemoveAllListeners();
                leftPanelGachaTypeToggle[i].onValueChanged.AddListener(isOn =>
                {
                    if (isOn)
                    {
                        PageModel.TabType.Value = tabType;
                    }
                });
                // A category with no gacha gets a toggle that cannot be pressed.
                leftPanelGachaTypeToggle[i].interactable = PageModel.CurrentGacha.GetGachaList().Any(e => e.GachaTabType2 == tabType);
            }
            leftPanelGachaTypeRootObject.SetActive(true);

            // Rebuilds the left banner list for the category currently in PageModel.TabType.
            await InitializeMenuPanel();

            // ガチャパネルコンテンツのクリア
            foreach (Transform child in rightPanelContent)
            {
                Destroy(child.gameObject);
            }
            
            //ガチャを順に捌く
            if (PageModel.CurrentGacha == null || PageModel.CurrentGacha.GetGachaList() == null)
            {
                return;
            }
            foreach (var gacha in PageModel.CurrentGacha.GetGachaList())
            {
                // A panel is created only for ids not yet in the map. A repeated id in the list
                // keeps its first panel.
                if (_mainPanelMap.ContainsKey(gacha.GachaViewSettingId) is false)
                {
                    var tabType = gacha.GachaTabType;
                    // Each deployed panel starts hidden and is shown later by SwitchTab. A
                    // GachaTabType not listed here gets no panel, and selecting it leaves the
                    // right side empty.
                    switch (tabType)
                    {
                        case GachaTabType.Limited:
                        {
                            var panel = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployLimitedPanel(this, new LayoutOption(), rightPanelContent);
                            panel.gameObject.SetActive(false);
                            _mainPanelMap.Add(gacha.GachaViewSettingId, panel);
                        }
                            break;
                        case GachaTabType.ByGem:
                        {
                            var panel = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGemPanel(this, new LayoutOption(), rightPanelContent);
                            panel.gameObject.SetActive(false);
                            _mainPanelMap.Add(gacha.GachaViewSettingId, panel);
                        }
                            break;
                        case GachaTabType.ByFriendPoint:
                        {
                            var panel = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployFriendPointPanel(this, new LayoutOption(), rightPanelContent);
                            panel.gameObject.SetActive(false);
                            _mainPanelMap.Add(gacha.GachaViewSettingId, panel);
                        }
                            break;
                        case GachaTabType.ByTicket:
                        {
                            var panel = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployTicketPanel(this, new LayoutOption(), rightPanelContent);
                            panel.gameObject.SetActive(false);
                            _mainPanelMap.Add(gacha.GachaViewSettingId, panel);
                        }
                            break;
                        case GachaTabType.BoxGacha:
                        {
                            var panel = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployBoxGachaPanel(this, new LayoutOption(), rightPanelContent);
                            panel.gameObject.SetActive(false);
                            _mainPanelMap.Add(gacha.GachaViewSettingId, panel);

                            // A box gacha also needs its box state loaded into the page model,
                            // keyed by GachaId.
                            PageModel.LoadBoxGachaEntity(gacha.GachaId);
                        }
                            break;
                        case GachaTabType.StepUpGacha:
                        {
                            var panel = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployStepUpGachaPanel(this, new LayoutOption(), rightPanelContent);
                            panel.gameObject.SetActive(false);
                            _mainPanelMap.Add(gacha.GachaViewSettingId, panel);

                            // Only the step-up gacha that is first in the current category is
                            // loaded and awaited here, because it may be shown right away. Other
                            // step-ups go through LoadStepUpGachaEntities.
                            var tabGachas = PageModel.TabType.Value;
                            var current = PageModel.CurrentGacha.GetGachaList(tabGachas).FirstOrDefault();
                            if (current?.GachaViewSettingId == gacha.GachaViewSettingId)
                            {
                                GachaStepUpEntity gachaStepUpEntity = await GachaService.Instance.LoadCurrentStepGacha(gacha.GachaStepUpId);
                                PageModel.SetStepUpGachaEntity(gacha.GachaStepUpId, gachaStepUpEntity);
                            }
                            else
                            {
                                PageModel.LoadStepUpGachaEntities(gacha.GachaStepUpId);
                            }
                        }
                            break;
                        case GachaTabType.ChoosePickup:
                        {
                            var panel = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployChoosePickupGacha(this, new LayoutOption(), rightPanelContent);
                            panel.gameObject.SetActive(false);
                            _mainPanelMap.Add(gacha.GachaViewSettingId, panel);
                        }
                            break;
                    }
                }

                if (PageModel.CurrentGacha == null || PageModel.CurrentGacha.GetGachaList() == null)
                {
                    return;
                }
            }

            // Every panel is initialised against the same PageModel and kept hidden. Null or
            // destroyed entries are skipped.
            foreach (var panel in _mainPanelMap.Values)
            {
                if (panel == null || panel.gameObject == null)
                {
                    continue;
                }

                panel.Initialize(PageModel);
                panel.gameObject.SetActive(false);
            }

            // The shared draw-button panel is deployed only when none exists. Its area is cleared
            // first so a single instance sits in commandPanelArea.
            if (null == _gachaTypeButtonPanel)
            {
                foreach (Transform child in commandPanelArea)
                {
                    if(child == null || child.gameObject == null)
                    {
                        continue;
                    }
                    Destroy(child.gameObject);
                }
                _gachaTypeButtonPanel = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGachaTypeButtonPanel(this, new LayoutOption(), commandPanelArea);
                _gachaTypeButtonPanel.Initialize(PageModel);
            }

            // The right background sprite is taken from the common component atlas by name.
            rightPanelBaseBackground.sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.CommonComponentAtlas.GetSprite("Common_Window_texture");
            rightPanelBaseBackground.gameObject.SetActive(true);

            // Both side panels go through the wide-screen resize with a unit scale.
            ScreenUtil.TryResizeForWiderScreen(leftPanel, Vector3.one);
            ScreenUtil.TryResizeForWiderScreen(rightPanel, Vector3.one);

            // 横長の画面だった場合は、横幅を持て余すため左右のコンテンツを真ん中によせて表示する
            // 比率でやってるため、もっと横長な解像度だと中央寄せしてもやっぱり持て余す。が解像度比率の都合対応としてもよい判定
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                // On screens wider than 16:9 the halves are pinned at x = ±510, and the command
                // panel follows the right half at (510, -316).
                rightPanel.transform.localPosition = new Vector2(510f, 0);
                leftPanel.transform.localPosition = new Vector2(-510f, 0);
                commandPanelArea.transform.localPosition = new Vector2(510f, -316f);
            }

            if (isEnterPage)
            {
                // Enter mode prefers the first Limited-category gacha and falls back to the first
                // gacha overall. First() throws if the list is empty.
                var gacha = PageModel.CurrentGacha.GetGachaList(GachaTabType2.Limited).FirstOrDefault();
                if(gacha == null)
                {
                    gacha = PageModel.CurrentGacha.GetGachaList().First();
                }
                await SwitchTab(gacha.GachaViewSettingId);
            }
            else
            {
                // Refresh mode depends on an earlier SwitchTab having set CurrentGachaViewEntity.
                await SwitchTab(PageModel.CurrentGachaViewEntity.GachaViewSettingId);
            }
            // Tells the tutorial that the page binder has finished deploying.
            PageModel.Tutorial.DeployedGachaPageBinder();
            
            // ガチャ購入でエラー発生時のガチャ課金所持チェックを行う
            GachaForcedExecution();
            
            // Input is released only after the initial tab is shown and the failed-draw check has
            // opened its dialog.
            SceneModel.View.Block = false;
        }

        #region 7日間限定ガチャ対応 バナー上の残り時間表示

        /// <summary>
        /// フォアグラウンド動作時の残り時間周期的更新処理から呼び出される、現在表示されているガチャの、<br/>
        /// 周期的に残り時間を更新していく処理専用
        /// </summary>
        public void SwitchRemainingTimeForDraw()
        {
            // Only the banner of the gacha on display is updated. A gacha without an N-hour
            // product has no entry and is ignored.
            var gachaViewEntity = PageModel.CurrentGachaViewEntity;
            GachaBannerIconPanel panel = null;
            nHourGachaBanners.TryGetValue(gachaViewEntity, out panel);

            if (panel == null)
            {
                return;
            }
            
            // 期間限定であるかつ購入可能なものかですでに購入可能上限に達してるか（=後、ガチャを引けるかどうか）
            if (gachaViewEntity.GachaPayment.Where(p => p.CanPlay).Any())
            {
                // The countdown target is the N-hour product's EndAt.
                var nHourProductInfo = gachaViewEntity.GetNHourProduct();
                if (gachaViewEntity.GachaTabType == GachaTabType.StepUpGacha)
                {
                    // A missing step-up entity gives null, and "is not true" treats that as
                    // unfinished, so the countdown is still shown.
                    if (gachaViewEntity.GachaStepUpEntity?.IsFinish is not true)
                    {
                        panel.SetRemainingTime(nHourProductInfo.EndAt);
                    }
                    else
                    {
                        // A finished step-up hides the timer even though a payment can still be
                        // played.
                        panel.SwitchRemainingTime(false);
                    }
                }
                else
                {
                    panel.SetRemainingTime(nHourProductInfo.EndAt);
                }
            }
            else
            {
                // With no playable payment left, the banner's timer is hidden.
                panel.SwitchRemainingTime(false);
            }
        }
        
        /// <summary>
        /// `SceneSetting.DisplayRemaining()` から呼び出して全てのバナーの残り時間表示を更新する
        /// </summary>
        public void SwitchRemainingTimeForAll()
        {
            // Uses the same rules as SwitchRemainingTimeForDraw, except that banners failing a
            // check are skipped and keep their current display instead of being hidden.
            foreach (var (gachaViewEntity, panel) in nHourGachaBanners)
            {
                // 期間限定であるかつ購入可能なものかですでに購入可能上限に達してるか（=後、ガチャを引けるかどうか）
                if (!gachaViewEntity.GachaPayment.Where(p => p.CanPlay).Any())
                {
                    continue;
                }

                var nHourProductInfo = gachaViewEntity.GetNHourProduct();
                if (gachaViewEntity.GachaTabType == GachaTabType.StepUpGacha)
                {
                    // Here only a step-up whose entity exists and reports IsFinish is skipped. A
                    // null entity still gets its time set.
                    if (gachaViewEntity.GachaStepUpEntity?.IsFinish is true)
                    {
                        continue;
                    }
                }

                panel.SetRemainingTime(nHourProductInfo.EndAt);
            }
        }

        #endregion

        #endregion

        #region Leave & Remove ※遷移時に呼ばれる

        /// <summary>
        /// Leaving destroys the banner list and switches the first toggle on. When that changes its
        /// value, its listener sets TabType to GachaTabType2 value 1, so the next entry starts in
        /// that category.
        /// </summary>
        protected override Task OnLeavePage()
        {
            if (_gachaBannerList != null)
            {
                Destroy(_gachaBannerList.gameObject);
                _gachaBannerList = null;
            }

            leftPanelGachaTypeToggle[0].isOn = true;

            Remove();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Drops cached references and data so the next PageInit rebuilds from scratch. Panel
        /// GameObjects are not destroyed here.
        /// </summary>
        private void Remove()
        {
            _gachaTypeButtonPanel = null;
            // Clearing CurrentGacha makes PageInit load it again from the server model.
            PageModel.CurrentGacha = null;
            PageModel.GachaBoxEntities.Clear();
            nHourGachaBanners.Clear();
            _mainPanelMap.Clear();
        }

        #endregion

        #region bind

        protected override void PageBind(SceneModel model)
        {
            //右側表示を変更する
            PageModel.gachaViewId.Subscribe(async id =>
            {
                if (!id.HasValue)
                {
                    return;
                }

                await SwitchTab(id.Value);
                PageModel.gachaViewId.Value = null;
            });
            
            // Works out what the player owns and what would remain after paying, then hands both
            // to the active panel's confirmation dialog.
            PageModel.OnPayment.Subscribe(async payment =>
            {
                if (payment == null)
                {
                    return;
                }
                long possession = 0;
                long result = 0;
                switch(payment.PaymentMethodType)
                {
                    case GachaPaymentMethodType.Free:
                    case GachaPaymentMethodType.Paid:
                        // Gems count free and paid together, and the price is taken once without a
                        // draw count. For example, 100 free plus 50 paid at price 150 leaves 0.
                        MoneyEntity moneyEntity = GeServerAgent.ServerProvider.Model.Money.GetMoneyEntity();
                        if (moneyEntity != null)
                        {
                            possession = moneyEntity.FreeGems + moneyEntity.PaidGems;
                        }
                        result = possession - payment.Price;
                        break;
                    case GachaPaymentMethodType.FriendPoint:
                        // Friend points come from the social status. If it is missing, possession
                        // stays 0.
                        FriendSocialStatusEntity friendSocialStatusEntity = GeServerAgent.ServerProvider.Model.Friend.GetSocialStatus();
                        if(friendSocialStatusEntity != null)
                        {
                            possession = friendSocialStatusEntity.FriendPoint;
                        }
                        if (payment.DrawCount > GachaConst.SingleDrawCount)
                        {
                            // For multi-draws, payment.Price is overwritten with the total, so the
                            // confirmation dialog shows the whole cost. For example, price 200
                            // with DrawCount 10 gives 2000. The total is taken from the per-draw
                            // price seen first, so opening the dialog again does not multiply it again.
                            if (!_unitPrices.TryGetValue(payment, out var unitPrice))
                            {
                                unitPrice = payment.Price;
                                _unitPrices[payment] = unitPrice;
                            }
                            payment.Price = unitPrice * payment.DrawCount;
                            result = possession - payment.Price;
                        }
                        else
                        {
                            // A single draw uses Price as it is.
                            result = possession - payment.Price;
                        }
                        break;
                    case GachaPaymentMethodType.GachaTicket:
                        // The ticket entry is matched by PaymentId, and First() throws if no
                        // ticket gacha carries this payment. Tickets needed equal Price times
                        // PageModel.nextGachaDrawCount: price 1, count 10 and 12 owned leaves 2.
                        CurrentTicketGachaEntity currentTicketGachaEntity = PageModel.CurrentGacha.GetTicketGachaList().Where(x => x.GachaPayment.PaymentId == payment.PaymentId).First();
                        if (currentTicketGachaEntity != null)
                        {
                            possession = currentTicketGachaEntity.PossessionQuantity;
                        }
                        result = possession - (payment.Price * PageModel.nextGachaDrawCount);
                        break;
                    case GachaPaymentMethodType.Item:
                        // Items are looked up by item type and sub id, and the cost is scaled by
                        // nextGachaDrawCount as for tickets.
                        var itemEntity = ItemService.Instance.GetItem(payment.ItemType, payment.SubId, null);
                        if (itemEntity != null)
                        {
                            possession = itemEntity.Quantity;
                        }
                        result = possession - (payment.Price * PageModel.nextGachaDrawCount);
                        break;
                }

                // When the owned amount could not be read, possession is 0 and result is negative.
                // A gem price of 300 gives -300.
                await _activeMainPanel.ShowConfirmationDialog(payment, possession, result);
            });

            PageModel.OnRefreshGachaBannerList.Subscribe(async _ =>
            {
                // ClientBlock covers only the banner list rebuild, not the right-hand panels.
                SceneModel.View.ClientBlock = true;
                await InitializeMenuPanel();
                SceneModel.View.ClientBlock = false;
            }).AddTo(this).AddTo(PageModel);

            PageModel.OnGachaPageRefresh.Subscribe(async _ =>
            {
                // A full refresh is Remove plus PageInit(false). Complete is set only after the
                // rebuild finishes.
                await PageRefresh();
                PageModel.Complete = true;
            }).AddTo(this).AddTo(PageModel);
            
            PageModel.OnRefreshGachaBannerNHourNotation.Subscribe(_ =>
            {
                // Re-evaluates the countdown of the banner currently on display.
                SwitchRemainingTimeForDraw();
            }).AddTo(this).AddTo(PageModel);
            
            // チュートリアル関連Bind
            BindForTutorial(model);
        }

        /// <summary>
        /// The order matters: Remove must clear the panel map and the button panel first, or
        /// PageInit would reuse stale panels whose objects it is about to destroy.
        /// </summary>
        private async Task PageRefresh()
        {
            Remove();
            await PageInit(false);
        }

        #endregion
        /// <summary>
        /// Precondition: the banner list exists and gachaViewId is in the current gacha list.
        /// First() throws otherwise.
        /// </summary>
        private async Task SwitchTab(long gachaViewId)
        {
            _gachaBannerList.Select(gachaViewId);
            var gachaViewSettingInfo = PageModel.CurrentGacha.GetGachaList()
                .First(g => g.GachaViewSettingId == gachaViewId);
            PageModel.CurrentGachaViewEntity = gachaViewSettingInfo;

            // Turning the category toggle on can fire its listener and change PageModel.TabType to
            // the selected gacha's category.
            leftPanelGachaTypeToggle[(int)gachaViewSettingInfo.GachaTabType2 - 1].isOn = true;
            
            if (null != _activeMainPanel)
            {
                // The previous panel is hidden before the lookup below replaces the reference.
                _activeMainPanel.gameObject.SetActive(false);
            }

            //右に表示されているのが、どのガチャか
            _mainPanelMap.TryGetValue(gachaViewId, out _activeMainPanel);

            if (null != _activeMainPanel)
            {
                if (null != _gachaTypeButtonPanel)
                {
                    // The shared buttons are rebound to this view id and to the new panel's draw
                    // handler.
                    _gachaTypeButtonPanel.SetButtons(gachaViewId, _activeMainPanel.OnClickGachaDrawButton);
                }
                // ClientBlock stays on while the panel refreshes from its data, which may take
                // more than one frame.
                this.SceneModel.View.ClientBlock = true;
                await _activeMainPanel.Refresh();
                this.SceneModel.View.ClientBlock = false;
                // Checked again because _activeMainPanel may have changed while Refresh was
                // awaited.
                if (_activeMainPanel != null)
                {
                    _activeMainPanel.gameObject.SetActive(true);
                }
            }

            if (null != _activeMainPanel && null != _gachaTypeButtonPanel)
            {
                // Button state is refreshed only when both the active panel and the shared button
                // panel exist.
                _gachaTypeButtonPanel.RefreshBottonState();
            }
        }


        /// <summary>
        /// ガチャ一覧(左側)の表示をリフレッシュする
        /// メニュー初期化と、価格上限に達した時、称号またはBOXテーマのガチャのいずれか条件身ての種類が0になった時に呼ばれる
        /// </summary>
        private async Task InitializeMenuPanel()
        {
            // The existing list is always destroyed so it can be rebuilt against the current
            // TabType.
            if (_gachaBannerList != null)
            {
                Destroy(_gachaBannerList.gameObject);
                _gachaBannerList = null;
            }

            if (null == _gachaBannerList)
            {
                // Any other leftover children of the scroll area are removed as well.
                foreach (Transform child in leftScrollArea)
                {
                    Destroy(child.gameObject);
                }

                // The list is 408 wide, has no padding and stretches to the scroll area's height.
                var panel = await gachaBannerListPrefab.Deploy<GachaBannerList>(
                    this,
                    new ListLayoutOption
                    {
                        Width = 408,
                        ListPadding = new RectOffset(
                            0, 0, 0, 0
                        ),
                        StretchHeight = true
                    },
                    leftScrollArea);
                _gachaBannerList = panel;

                // Without gacha data, the new list is left empty.
                if (PageModel.CurrentGacha == null || PageModel.CurrentGacha.GetGachaList() == null)
                {
                    return;
                }

                _gachaBannerList.BackgroundImage.gameObject.SetActive(false);
                _gachaBannerList.ScrollShadowImage.gameObject.SetActive(false);

                //アイコン追加
                nHourGachaBanners.Clear();
                // Only gachas in the selected category get a banner. The loop stops early if the
                // data or the list disappears during iteration.
                foreach (var gacha in PageModel.CurrentGacha.GetGachaList(PageModel.TabType.Value))
                {
                    InitBannerIcon(gacha);
                    if (gacha == null || PageModel.CurrentGacha == null || PageModel.CurrentGacha.GetGachaList() == null
                        || _gachaBannerList == null || _gachaBannerList.gameObject == null)
                    {
                        break;
                    }
                }
                
                // 左側ガチャバナーの残り時間表示・非表示制御
                SwitchRemainingTimeForAll();
            }
            else
            {
                GachaBannerIconPanel panel = _gachaBannerList?.GetPanel(PageModel.CurrentGachaViewEntity.GachaViewSettingId);
                if (panel != null && panel.gameObject != null)
                {
                    UpdateIconState(panel, GachaTabType.ByTicket);
                }
            }
        }


        private void InitBannerIcon(GachaViewEntity gacha)
        {
            var gachaViewId = gacha.GachaViewSettingId;
            var menuResId = gacha.MenuResourceId;
            // The banner is created from the view setting id and the menu resource id. Its null
            // checks come after this call has already read gacha.
            var panel = _gachaBannerList.AddIcon(gachaViewId, menuResId);
            if (panel == null || panel.gameObject == null || gacha == null)
            {
                return;
            }

            // Only ticket gachas can get the mark; every other type is set unmarked.
            UpdateIconState(panel, gacha.GachaTabType);
            // The banner uses the wide frame while selected.
            panel.UseWideFrameOnSelect = true;

            // Clicking a banner goes through the same SwitchTab path as programmatic requests.
            panel.OnClick = async _gachaViewId =>
            {
                await SwitchTab(_gachaViewId);
            };

            // Only gachas that have an N-hour product take part in the countdown updates.
            if (gacha.GetNHourProduct() != null)
            {
                nHourGachaBanners.Add(gacha, panel);
            }
        }

        /// <summary>
        /// 「BOXテーマ」と「称号」のガチャの左側のアイコンの見た目を再描画
        /// 1.チケットガチャの所持数が0になった時
        /// 2.チュートリアル中に1回ガチャが引けるようになったとき
        /// </summary>
        private void UpdateIconState(GachaBannerIconPanel icon, GachaTabType tabType)
        {
            bool isMark = false;
            // The mark is computed only for the ticket type; any other type passes false.
            if (tabType == GachaTabType.ByTicket)
            {
                // Without ticket data the icon is left untouched instead of being cleared.
                var ticketGachas = PageModel.CurrentGacha?.GetTicketGachaList()?.ToList();
                if (ticketGachas == null)
                {
                    return;
                }

                // The mark shows when at least one ticket gacha has a positive PossessionQuantity:
                // owning 0 and 3 marks it, owning 0 and 0 does not.
                isMark = ticketGachas.FindIndex(it => it.PossessionQuantity > 0) >= 0;
            }

            // setMark is skipped when icon is null.
            icon?.setMark(isMark);
        }

        #region エラーによりガチャが実行されなかった場合の実行処理
        
        /// <summary>
        /// ガチャ実行が行われなかったように見えるバグの対策
        /// バナーガチャの課金画面で、お支払いが動いている最中にエラーに飛び、レスポンスは返ってきたがクライアントの処理は飛んだ場合に表示されているように見える
        /// </summary>
        private void GachaForcedExecution()
        {
            //　課金情報バグで金庫からガチャを引いていない場合、
            if (PageModel.CurrentGacha == null || PageModel.CurrentGacha.HasFailedGachaTicket() is false)
            {
                return;
            }
            
            // 未実行のガチャを引くか否かの選択確認 未実行の伝達Modelをcurrentに持たせてから引くかを問いかける
            // OKの場合はMainPanelBase.DrawGachaを抜き取って実行させます
            // ガチャを回す場合はPageModel.CurrentGacha.GetFailedGachaTicketList()を用いて引数準備
            // typeによって挙動分けは仕様でこない手はずなので・・・→typeはセリフが違うぐらい

            SceneModel.View.ShowMessageDialog(
                "確認", 
                "エラーにより実行されなかったガチャがある為、\r\nガチャを実行します",
                ok: async () =>
                {
                    try
                    {
                        // The first failed ticket's payment is drawn once. If the list is empty,
                        // First() throws and the catch below handles it.
                        var payment = PageModel.CurrentGacha.GetFailedGachaTicketList().First().GachaPayment;
                        // The step-up id is passed only when the gacha on display is a step-up, in
                        // the same way as a normal panel draw.
                        var drawResult = await PageModel.DrawGachaAsync(
                            payment, 
                            drawCount:1, 
                            unitId: null, 
                            //Panelと同じ。mainGachaStepNumberもcurrentに持ってる和むステップアップのIdを
                            gachaStepUpId: PageModel.CurrentGachaViewEntity.IsStepUpGacha
                                ? (long?)PageModel.CurrentGachaViewEntity.GachaStepUpId
                                : null
                        );
                    
                        // An expired item shows a message instead of the result dialog. In that
                        // case no result dialog opens, so no further retry runs from here.
                        if (drawResult.ItemUsageState == ItemUsageState.LimitExpired)
                        {
                            SceneModel.View.ShowMessageDialog(
                                "確認",
                                "アイテムの使用期限が過ぎています。");
                        }
                        else
                        {
                            // The ticket list is refreshed before showing results, so the next
                            // failed-ticket check sees updated data.
                            PageModel.RefreshGachaTicketList();
                            GachaResultDialog result = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGachaResultDialog(this);
                            // Closing the result dialog runs the check again. Failed tickets are
                            // therefore drawn one at a time until HasFailedGachaTicket returns
                            // false.
                            Action<GachaResultDialog> reDrawGacha = _ =>
                            {
                                GachaForcedExecution();
                            };
                            result.Show(
                                new GachaResultDialog.ShowParameterType
                                {
                                    OnClose = () => reDrawGacha(result),
                                    DrawResult = drawResult,
                                    DrawCount = 1,
                                    ConfirmDialogParam = new GachaConfirmationDialog.ShowParameterType(
                                        payment: payment, 
                                        pageModel: PageModel
                                    )
                                }
                            );
                            //AP・プロジェクトアイドル加算距離のお知らせ表示
                            PageModel.InvokeGachaDrawCompleted(false);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure in the forced draw, including an empty failed list, is
                        // passed to the shared exception handler instead of escaping the dialog
                        // callback.
                        SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                    }
                }
            );
        }
        
        #endregion

        /// <summary>
        /// チュートリアル関連Bind
        /// </summary>
        /// <param name="model"></param>
        private void BindForTutorial(SceneModel model)
        {
            // 汎用バインド
            PageModel.Tutorial.OnInvokeMethod.Subscribe(arg =>
            {
                if (arg == null) return;

                // GetMethod(string) finds public methods only, so tutorial targets such as
                // OnSwitchGemTab must stay public. If a name is not found, nothing runs.
                var info = GetType().GetMethod(arg.MethodName);
                // A non-null ObjectType is passed as the single argument. Otherwise the method is
                // called with no arguments.
                var param = arg.ObjectType == null ? null : new object[] { arg.ObjectType };
                info?.Invoke(this, param);
            }).AddTo(this).AddTo(PageModel);

            // ジェムガチャ(オーブガチャ)タブをタップ処理
            PageModel.Tutorial.OnSwitchGemGacha.Subscribe(async _ =>
            {
                // Switches to the first gem gacha and awaits the tab change.
                await OnSwitchGemTabForTutorial();
            }).AddTo(this).AddTo(PageModel);
        }

        /// <summary>
        /// Takes the first ByGem gacha. FirstOrDefault yields null when there is none, and reading
        /// GachaViewSettingId then throws.
        /// </summary>
        private async Task OnSwitchGemTabForTutorial()
        {
            // オーブガチャ
            var gacha = PageModel.CurrentGacha.GetGachaList().Where(g => g.GachaTabType == global::GeServerAgent.Model.Entity.Define.GachaTabType.ByGem).FirstOrDefault();
            await SwitchTab(gacha.GachaViewSettingId);
        }

        /// <summary>
        /// Reached through reflection from the tutorial. Invoke returns at the first await, so the
        /// caller learns of completion only through the Action passed in obj.
        /// </summary>
        public async void OnSwitchGemTab(object obj)
        {
            var onCompleted = obj as Action;
            var gacha = PageModel.CurrentGacha.GetGachaList().Where(g => g.GachaTabType == global::GeServerAgent.Model.Entity.Define.GachaTabType.ByGem).FirstOrDefault();
            await SwitchTab(gacha.GachaViewSettingId);
            // The callback runs after SwitchTab has finished refreshing the gem panel. If obj is
            // not an Action, no callback runs.
            onCompleted?.Invoke();
        }
    }
}
