/*
 * Holds the gacha page's shared state and event streams. These include the selected gacha and
 * payment as reactive properties, the tab and view selection, per-id caches of box, step-up and
 * pickup data, and subjects that views use to request refreshes. Initialize stores the scene model
 * and installs the subscriptions, so it must run before use. Gem draws compare the held gems with
 * the price, then open either the confirmation dialog or an offer of the shop. Point draws run
 * through PaymentComponent.StartPayment, whose callback Ignition publishes the stored result for
 * the Initialize subscriber to draw and show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gemini;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Entity.ViewModel.Money;
using GeServerAgent.Model.Entity.ViewModel.Shop;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;
using Gemini.Gacha;
using Gemini.Resource.Cache;
using UniRx;
using UnityEngine;

namespace Gemini
{
    public class GachaPageModel : PageModelBase
    {
        //ガチャページ遷移予定モデレー
        public SceneModel SceneModel;

        //そのとき選択しているガチャ１件のデータ？
        private ReactiveProperty<CurrentGachaEntity> _currentGacha = new ReactiveProperty<CurrentGachaEntity>();
        /// <summary>
        /// Setting a new value notifies OnCurrentGacha. The subscriber installed by Initialize then
        /// reapplies cached step-up data to the gachas in it.
        /// </summary>
        public CurrentGachaEntity CurrentGacha
        {
            get { return _currentGacha.Value; }
            set { _currentGacha.Value = value; }
        }

        public IObservable<CurrentGachaEntity> OnCurrentGacha
        {
            get { return _currentGacha; }

        }

        // そのとき選択しているガチャの選択肢１件？
        private ReactiveProperty<GachaPaymentEntity> _payment = new ReactiveProperty<GachaPaymentEntity>();
        /// <summary>
        /// Unlike CurrentGacha, assigning the same payment again still notifies subscribers, so
        /// reselecting a payment re-runs whatever listens to OnPayment.
        /// </summary>
        public GachaPaymentEntity Payment
        {
            get { return _payment.Value; }
            set
            {
                if (value == _payment.Value)
                {
                    _payment.SetValueAndForceNotify(value); // 強制通知
                    return;
                }
                else
                {
                    _payment.Value = value; // override the current value with `value`. also fire notification
                }
            }
        }

        public IObservable<GachaPaymentEntity> OnPayment
        {
            get { return _payment; }
        }

        /// <summary>
        /// This is a subject rather than a property, so only subscribers present when a payment
        /// succeeds receive the result. Initialize must therefore have run before any payment
        /// completes.
        /// </summary>
        private Subject<PlatformPointPaymentResult> _platformPointPaymentSuccess = new Subject<PlatformPointPaymentResult>();

        /// <summary>
        /// Publishes to OnPlatformPointPaymentSuccess. Ignition calls this once the external
        /// payment finishes.
        /// </summary>
        public void PlatformPointPaymentSuccess(PlatformPointPaymentResult result)
        {
            _platformPointPaymentSuccess.OnNext(result);
        }

        public IObservable<PlatformPointPaymentResult> OnPlatformPointPaymentSuccess
        {
            get { return _platformPointPaymentSuccess; }
        }

        /// <summary>
        /// Id of the selected gacha view setting, where null means nothing is selected. On a tab
        /// change the TabType subscriber replaces a null or missing id with the first view of the
        /// new tab.
        /// </summary>
        public ReactiveProperty<long?> gachaViewId = new ReactiveProperty<long?>();

        private Subject<Unit> _gachaDrawCompleted = new Subject<Unit>();
        public IObservable<Unit> OnGachaDrawCompleted
        { 
            get{ return _gachaDrawCompleted; }
        }
        public Subject<Unit> _refreshGachaDrawButton = new Subject<Unit>();
        public IObservable<Unit> RefreshGachaDrawButton
        {
            get { return _refreshGachaDrawButton; }
        }

        public void InvokeRefreshGachaDrawButton()
        {
            _refreshGachaDrawButton.OnNext(Unit.Default);
        }

        /// <summary>
        /// OnGachaDrawCompleted always fires. The banner N-hour notation stream fires only when the
        /// flag is true, as in the point-payment draw.
        /// </summary>
        public void InvokeGachaDrawCompleted(bool isRefreshNHourNotation = false)
        {
            _gachaDrawCompleted.OnNext(Unit.Default);
            if (isRefreshNHourNotation) _refreshGachaBannerNHourNotation.OnNext(Unit.Default);
        }

        /// <summary>
        /// The payment is cached before the await, so animation code can read it while the server
        /// draw is still pending.
        /// </summary>
        public async Task<GachaDrawResultEntity> DrawGachaAsync(GachaPaymentEntity payment, int drawCount, long? unitId = null, long? gachaStepUpId = null)
        {
            //課金アニメーションのキャッシュ
            CurrentPaymentForAnimation = payment;

            return await GachaService.Instance.DrawGacha(payment, drawCount, unitId, gachaStepUpId);
        }

        /// <summary>
        /// Starts on Gem. The subscriber installed by Initialize skips this initial value, so only
        /// later tab changes reselect the view.
        /// </summary>
        public ReactiveProperty<GachaTabType2> TabType = new ReactiveProperty<GachaTabType2>(GachaTabType2.Gem);

        // アニメーション用に課金キャッシュ(暫定対応)
        public GachaPaymentEntity CurrentPaymentForAnimation;

        // 次のガチャでのdrawCountを保持（ガチャ結果画面のボタンタップで使用）
        public int nextGachaDrawCount;

        public bool Complete { get; set; }

        /// <summary>
        /// The gem balance is the sum of free and paid gems, or 0 when the money entity is
        /// unavailable. If the button type matches neither case, or the panel has no payment for
        /// it, no price is compared. In that case the confirmation dialog opens with a null
        /// payment, the full balance and a remainder of 0.
        /// </summary>
        public async Task OnClickGemGachaDrawButton(GachaButtonType buttonType, MultiPaymentPanelBase panel)
        {
            // 手持ち冥霊石の取得
            var canSpendGems = 0;
            var entity = GeServerAgent.ServerProvider.Model.Money.GetMoneyEntity();
            if(entity != null)
            {
                canSpendGems = entity.FreeGems + entity.PaidGems;
            }

            var isGemShort = false;
            var restGems = 0;

            GachaPaymentEntity activePayment = null;

            switch (buttonType)
            {
                case GachaButtonType.Gem:

                    //片引きの手持ちと比較する
                    if (panel.Payment != null)
                    {
                        activePayment = panel.Payment;
                        // Price is subtracted from the held gems, e.g. 250 held and a price of
                        // 300 gives -50, which marks the player as short.
                        restGems = canSpendGems - panel.Payment.Price;
                        if (restGems < 0)
                        {
                            isGemShort = true;
                        }
                    }

                    break;
                case GachaButtonType.GemContinuity:
                    // In tutorial mode the balance check is skipped. The dialog gets the
                    // multi-draw price as the held amount and 0 as the remainder, and the method
                    // returns.
                    if (panel.PaymentForMulti != null)
                    {
                        // チュートリアルモードのときはダイアログ飛ばす
                        if (TutorialInfo.Instance.IsTutorialActive())
                        {
                            // ガシャ引く世界へ
                            await panel.ShowConfirmationDialog(panel.PaymentForMulti, panel.PaymentForMulti.Price, 0);
                            return;
                        }

                        //引数割り当て前にここで判定しなくてよさそうな予感
                        if (panel.PaymentForMulti != null)
                        {
                            //10回引きの手持ちと比較する
                            activePayment = panel.PaymentForMulti;
                            // Same shortage test as the single draw, using the multi-draw price
                            // instead.
                            restGems = canSpendGems - panel.PaymentForMulti.Price;
                            if (restGems < 0)
                            {
                                isGemShort = true;
                            }
                        }
                    }

                    break;

            }
        
            // A player without enough gems gets a dialog whose OK button opens the shop, instead
            // of the draw confirmation.
            if (isGemShort)
            {
                SceneModel.View.ShowConfirmDialog("確認", "冥霊石が足りません。冥霊石を購入しますか？", async () =>
                {
                    // ショップの初期表示タブ指定
                    var shopPageModel = SceneModel.FindModel<ShopPageModel>();
                    // Set before loading so that the shop opens on its point tab.
                    shopPageModel.InitialShopTabType = ShopTabType.Point;

                    // ショップへ
                    await SceneModel.Loader.Load(SceneModel, SceneFlag.Shop, ViewLayerFlagName.ShopMain, forHistory: true);

                }, okButtonText: "ショップへ");
            }
            else
            {
                // Passes the held total and the remainder after the price, so the dialog can show
                // both.
                await panel.ShowConfirmationDialog(activePayment, canSpendGems, restGems);
            }

        }

        /// <summary>
        /// Copies the single or multi payment into panel.PaymentSelect, and other button types keep
        /// whatever PaymentSelect already held. Nothing happens when the selected payment has no
        /// shop item price.
        /// </summary>
        public async Task OnClickPlatFormGachaDrawButton(GachaButtonType buttonType, PlatFormPaymentPanelBase panel)
        {
            switch (buttonType)
            {
                case GachaButtonType.TorvatraPoint:

                    //片引きボタン
                    panel.PaymentSelect = panel.Payment;
                    break;

                case GachaButtonType.TorvatraPointContinuity:

                    //10引きボタン
                    panel.PaymentSelect = panel.PaymentForMulti;
                    break;

            }

            if (panel.PaymentSelect.ItemPrice != null)
            {
                // 未決済があるか確認
                var isWatingPayment = await GeServerAgent.ServerProvider.Model.Gacha.CheckWaitingPayment(panel.PaymentSelect);
                // A pending settlement diverts to the forced-draw dialog, which is given the
                // multi-draw payment, and no new payment is started.
                if (isWatingPayment)
                {
                    await panel.ShowForceDrowConfirmDialog(panel.PaymentForMulti, panel.PaymentForMulti.Price, 0);
                    return;
                }

                // Stored before the payment starts because Ignition reads this property when the
                // payment callback fires.
                CurrentPaymentResult = new PlatformPointPaymentResult();
                CurrentPaymentResult.GachaPaymentEntity = panel.PaymentSelect;
                CurrentPaymentResult.Success = true;
                CurrentPaymentResult.Panel = panel;
                ShopItemEntity shopItem = panel.PaymentSelect.ItemPrice;

                // Ignition is passed as the completion callback.
                await PaymentComponent.StartPayment(SceneModel, shopItem, Ignition, default);

            }
        }

        /// <summary>
        /// Publishes the stored result and then clears it. A second call therefore publishes null,
        /// which the Initialize subscriber ignores.
        /// </summary>
        public void Ignition(ShopResultEntity shopResult)
        {
            PlatformPointPaymentSuccess(CurrentPaymentResult);

            CurrentPaymentResult = null;
        }

        //ガシャ用に割り当てたフワポボタンの情報
        public PlatformPointPaymentResult CurrentPaymentResult { get; set; }

        /// <summary>
        /// Carries a payment from the point-payment click to the success subscriber. The panel in
        /// it is refreshed and hosts the result dialog.
        /// </summary>
        public class PlatformPointPaymentResult
        {
            public MainPanelBase Panel { get; set; }

            // 決済結果を格納する
            public bool Success { get; set; }

            public GachaPaymentEntity GachaPaymentEntity { get; set; }

        }

        private Subject<Unit> _refreshFriendPoint = new Subject<Unit>();
        public IObservable<Unit> OnRefreshFriendPoint
        {
            get { return _refreshFriendPoint; }
        }

        public void RefreshFriendPoint()
        {
            _refreshFriendPoint.OnNext(Unit.Default);
        }

        private Subject<Unit> _refreshGachaTicketList = new Subject<Unit>();
        public IObservable<Unit> OnRefreshGachaTicketList
        {
            get { return _refreshGachaTicketList; }
        }

        public void RefreshGachaTicketList()
        {
            _refreshGachaTicketList.OnNext(Unit.Default);
        }

        private Subject<Unit> _refreshGachaBannerList = new Subject<Unit>();
        public IObservable<Unit> OnRefreshGachaBannerList
        {
            get { return _refreshGachaBannerList; }
        }
        public void RefreshGachaBannerList()
        {
            _refreshGachaBannerList.OnNext(Unit.Default);
        }
        /// <summary>
        /// Fires only through InvokeGachaDrawCompleted(true).
        /// </summary>
        private Subject<Unit> _refreshGachaBannerNHourNotation = new Subject<Unit>();
        public IObservable<Unit> OnRefreshGachaBannerNHourNotation
        {
            get { return _refreshGachaBannerNHourNotation; }
        }

        private Subject<Unit> _gachaPageRefresh = new Subject<Unit>();
        public IObservable<Unit> OnGachaPageRefresh
        {
            get { return _gachaPageRefresh; }
        }

        public void GachaPageRefresh()
        {
            _gachaPageRefresh.OnNext(Unit.Default);
        }

        /// <summary>
        /// exHashMapのないところなので代用
        /// </summary>
        public HashMap<long, CurrentGachaBoxEntity> GachaBoxEntities = new HashMap<long, CurrentGachaBoxEntity>(16);
        /// <summary>
        /// The 16 is only an initial capacity. Both caches grow as needed and overwrite entries by
        /// id.
        /// </summary>
        public HashMap<long, GachaStepUpEntity> StepUpGachaEntities = new HashMap<long, GachaStepUpEntity>(16);

        /// <summary>
        /// Pickup data per gacha id. GetCurrentChoosePickupGachaEntity returns null for an id that
        /// has not been stored.
        /// </summary>
        private Dictionary<long, CurrentGachaChoosePickupUnitEntity> choosePickupGachaEntityHash = new Dictionary<long, CurrentGachaChoosePickupUnitEntity>();

        /// <summary>
        /// Looks up by the current view's gacha id and returns null when no box has been cached for
        /// it.
        /// </summary>
        public CurrentGachaBoxEntity GetCurrentGachaBoxEntity()
        {
            var CurrentGachaBoxEntity = default(CurrentGachaBoxEntity);
            GachaBoxEntities.TryGetValue(CurrentGachaViewEntity.GachaId, out CurrentGachaBoxEntity);

            return CurrentGachaBoxEntity;
        }

        /// <summary>
        /// Fire-and-forget: the load starts inside a subscription and the method returns at once.
        /// The cache is filled later, and callers can neither await the load nor receive its
        /// exceptions.
        /// </summary>
        public void LoadBoxGachaEntity(long gachaId)
        {
            Observable.ReturnUnit().Subscribe(async (x) =>
            {
                var box = await GachaService.Instance.LoadCurrentGachaBox(gachaId);
                this.SetBoxGachaEntity(gachaId, box);
            });
        }

        /// <summary>
        /// Adds or overwrites the entry, and a null box is stored as given.
        /// </summary>
        public void SetBoxGachaEntity(long gachaId, CurrentGachaBoxEntity box)
        {
            if (!GachaBoxEntities.ContainsKey(gachaId))
            {
                GachaBoxEntities.Add(gachaId, box);
            }
            else
            {
                GachaBoxEntities[gachaId] = box;
            }
        }

        public void LoadStepUpGachaEntities(long gachaStepUpId)
        {
            Observable.ReturnUnit().Subscribe(async (x) =>
            {
                var stepUp = await GachaService.Instance.LoadCurrentStepGacha(gachaStepUpId);
                this.SetStepUpGachaEntity(gachaStepUpId, stepUp);
            });
        }

        /// <summary>
        /// A null entity leaves the cache untouched but still copies any cached entry into the
        /// matching gachas of CurrentGacha. Initialize calls this with null to re-attach cached
        /// data whenever the current gacha changes.
        /// </summary>
        public void SetStepUpGachaEntity(long gachaStepUpId, GachaStepUpEntity stepUpEntity)
        {
            if (stepUpEntity != null)
            {
                if (!StepUpGachaEntities.ContainsKey(gachaStepUpId))
                {
                    StepUpGachaEntities.Add(gachaStepUpId, stepUpEntity);
                }
                else
                {
                    StepUpGachaEntities[gachaStepUpId] = stepUpEntity;
                }
            }

            // Without a current gacha, only the cache is updated.
            if (CurrentGacha != null)
            {
                CurrentGacha.GetGachaList().ForEach(gacha =>
                {
                    if (gacha.IsStepUpGacha && gacha.GachaStepUpId == gachaStepUpId)
                    {
                        if (StepUpGachaEntities.ContainsKey(gachaStepUpId))
                        {
                            gacha.GachaStepUpEntity = StepUpGachaEntities[gachaStepUpId];
                            // The step-up entity's payments replace the gacha's payment list, so
                            // its payments follow the current step.
                            gacha.GachaPayment = gacha.GachaStepUpEntity.GachaPayments;
                        }
                    }
                });
            }

        }

        /// <summary>
        /// Unlike the box and step-up loaders this can be awaited, and the entry is stored only
        /// after the server call returns.
        /// </summary>
        public async Task LoadChoosePickUpGachaEntity(long gachaId)
        {
            var choosePickUp = await GachaService.Instance.LoadChoosePickup(gachaId);
            SetChoosePickupGachaEntity(gachaId, choosePickUp);
        }

        public void SetChoosePickupGachaEntity(long gachaId, CurrentGachaChoosePickupUnitEntity choosePickupUnit)
        {
            if (!choosePickupGachaEntityHash.ContainsKey(gachaId))
            {
                choosePickupGachaEntityHash.Add(gachaId, choosePickupUnit);
            }
            else
            {
                choosePickupGachaEntityHash[gachaId] = choosePickupUnit;
            }
        }

        public CurrentGachaChoosePickupUnitEntity GetCurrentChoosePickupGachaEntity(long gachaId)
        {
            if (!choosePickupGachaEntityHash.ContainsKey(gachaId))
            {
                return null;
            }

            return choosePickupGachaEntityHash[gachaId];
        }

        /// <summary>
        /// 新キャラ告知用のSpriteを持っておくリスト
        /// </summary>
        public Dictionary<string, Sprite> NewUnitSpriteList { get; set; }
        public FrameWindowModel FrameWindow
        {
            get;
        } = new FrameWindowModel();

        public GachaPageTabMenuModel TabMenu { get; } = new GachaPageTabMenuModel();

        /// <summary>
        /// Its GachaId keys the box cache. Its step-up fields choose the step-up id and the reload
        /// path after a point-payment draw.
        /// </summary>
        public GachaViewEntity CurrentGachaViewEntity = new GachaViewEntity();
        public GachaPageTutorialModel Tutorial => _tutorial;
        private GachaPageTutorialModel _tutorial = new GachaPageTutorialModel();

        /// <summary>
        /// Must run before the page is used. Besides resetting the frame window and view selection
        /// and storing the scene model, it installs every subscription this model relies on, each
        /// registered with this model through AddTo.
        /// </summary>
        public override void Initialize(SceneModel model)
        {
            FrameWindow.CurrentWindowType = FrameWindowType.Full;

            gachaViewId.Value = null;

            this.SceneModel = model;

            OnCurrentGacha
            .Where(curren => curren != null)
            .Subscribe(curren =>
            {
                curren.GetGachaList().ForEach(gacha =>
                {
                    // Passing null only reapplies step-up data that is already cached, without
                    // loading anything.
                    this.SetStepUpGachaEntity(gacha.GachaStepUpId, null);
                });
            })
            .AddTo(this);

            // Draws once with the paid payment. It then reloads either the step-up data and the
            // panel or the whole current gacha, shows the result dialog on the paying panel and
            // fires the completion events. Any exception is handed to ExceptionHandler instead of
            // escaping the async subscriber.
            OnPlatformPointPaymentSuccess
            .Subscribe(async result =>
            {
                try
                {
                    if(result != null)
                    {
                        GachaConfirmationDialog.ShowParameterType confirmationDialogParam = null;

                        var selectGachaPayment = result.GachaPaymentEntity;


                        if (selectGachaPayment == null)
                        {
                            GeLogger.Warning("_paymentSelect is null");
                            return;
                        }

                        // 特別なガチャか
                        long? stepUpId = null;
                        // Only step-up views pass a step-up id to the server.
                        if (CurrentGachaViewEntity.IsStepUpGacha)
                        {
                            stepUpId = CurrentGachaViewEntity.GachaStepUpId;
                        }

                        var drawResult = await DrawGachaAsync(selectGachaPayment, 1, gachaStepUpId: stepUpId);

                        //if true 使用期限切れ
                        if (drawResult.ItemUsageState == ItemUsageState.Expire)
                        {
                            
                            // An expired item shows a message and stops before any reload or
                            // result dialog.
                            SceneModel.View.ShowMessageDialog("確認", "アイテムの使用期限が過ぎています。", ok: null);
                            return;
                        }
                        

                        foreach (var resultItem in drawResult.ResultItems)
                        {
                        }

                        //10連引き別案では使わないかもしれないけど残しておきたいコード①

                        if (CurrentGachaViewEntity.GachaType == GachaType.Step)
                        {
                            // Step gachas refresh only their step-up entry and the panel. Other
                            // types reload the whole current gacha, which also triggers the
                            // step-up reapply subscriber.
                            var stepGacha = await GachaService.Instance.LoadCurrentStepGacha(CurrentGachaViewEntity.GachaStepUpId);
                            this.SetStepUpGachaEntity(CurrentGachaViewEntity.GachaStepUpId, stepGacha);
                            await result.Panel.Refresh();
                        } 
                        else
                        {
                            CurrentGacha = await GeServerAgent.ServerProvider.Model.Gacha.LoadCurrentGacha();
                            GachaPageRefresh();
                        }


                        //10連引き別案では使わないかもしれないけど残しておきたいコード②
                        var resultDialog = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGachaResultDialog(result.Panel);
                        Action onClose = () =>
                        {
      
                        };

                        // The result dialog receives the draw result, and the confirmation
                        // parameter is passed as null.
                        resultDialog.Show(new GachaResultDialog.ShowParameterType()
                        {
                            OnClose = onClose,
                            DrawResult = drawResult,
                            ConfirmDialogParam = confirmationDialogParam
                        });

                        // True also fires the N-hour banner notation refresh.
                        InvokeGachaDrawCompleted(true);
                    }

                }
                catch (Exception e)
                {
                    ExceptionHandler.Instance.Handle(e);
                }
            })
            .AddTo(this);

            // Keeps the selected view valid for the new tab. If nothing is selected, or the
            // selection is missing from the new tab's list, the banner list is refreshed and the
            // tab's first view is chosen, or null if the tab is empty. Example: switching tabs
            // while view 5 is selected keeps 5 if the new tab also lists it. This relies on
            // CurrentGacha having been set before any tab change.
            TabType
            .SkipLatestValueOnSubscribe()
            .Subscribe(tab =>
            {
                if (gachaViewId.Value == null || CurrentGacha.GetGachaList(TabType.Value).Any(e => e.GachaViewSettingId == gachaViewId.Value) == false)
                {
                    RefreshGachaBannerList();
                    gachaViewId.Value = CurrentGacha.GetGachaList(TabType.Value).FirstOrDefault()?.GachaViewSettingId;
                }
                ///コンテンツと二つ前に存在していれば前の値を保持しておく
                ///コンテンツと直前の一つ前に存在していなければコンテンツの一番目を格納する

            })
            .AddTo(this);

        }
        public override void Finalize(SceneModel model)
        {
        }

    }
}
