/*
 * Drives the draw buttons of a gacha page. It shows the button group for the current gacha's tab
 * type, loads button images for each payment option, enables or greys out buttons from payment and
 * point state, and forwards clicks to a callback. Initialize must run once first: it wires button
 * clicks, tutorial method calls and the page model's refresh streams. SetButtons then sets the
 * view id, whose change looks up the matching GachaViewEntity and runs SwitchButtons, while
 * RefreshBottonState updates button states after draws or on request. The selection paths share
 * _currentGachaViewEntity, and image loads share tokenSource, which each SwitchButtons call
 * replaces.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Threading.Tasks;
using System.Threading;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent;

namespace Gemini.Gacha
{
    /// <summary>
    /// A deployable UI component whose serialized roots and buttons are assigned in the Unity
    /// inspector. Only one of the friend point, Gem, TorvatraPoint or step-up roots is meant to be
    /// visible at a time, except for pickup gachas, which can show both the Gem and TorvatraPoint
    /// roots.
    /// </summary>
    public class GachaTypeButtonPanel : DeployableComponentBase
    {
        /// <summary>
        /// フレンドポイントガチャ用ボタンのRoot
        /// </summary>
        [SerializeField]
        private GameObject friendPointGachaRoot;
        /// <summary>
        /// ジェムガチャ用ボタンのRoot
        /// </summary>
        [SerializeField]
        private GameObject gemGachaRoot;
        /// <summary>
        /// ジェムガチャ単発ボタン
        /// </summary>
        [SerializeField]
        private Button gemGachaButton;
        /// <summary>
        /// ジェムガチャ連続ボタン
        /// </summary>
        [SerializeField]
        private Button gemContinuityGachaButton;
        /// <summary>
        /// DMMポイントガチャ用ボタンのRoot
        /// </summary>
        [SerializeField]
        private GameObject torvatraPointGachaRoot;
        /// <summary>
        /// DMMポイントガチャ単発ボタン
        /// </summary>
        [SerializeField]
        private Button torvatraPointGachaButton;
        /// <summary>
        /// DMMポイントガチャ連続ボタン
        /// </summary>
        [SerializeField]
        private Button torvatraPointContinuityGachaButton;
        /// <summary>
        /// ステップアップガチャ用ボタンのRoot
        /// </summary>
        [SerializeField]
        private GameObject stepUpGachaRoot = default;
        /// <summary>
        /// ステップアップガチャボタン
        /// </summary>
        [SerializeField]
        private Button stepUpGachaButton = default;

        /// <summary>
        /// ジェム単発ガチャボタンの公開用プロパティ
        /// </summary>
        public Button GemSingleGachaButton => gemGachaButton;

        /// <summary>
        /// ジェム連続ガチャボタンの公開用プロパティ
        /// </summary>
        public Button GemMultiGachaButton => gemContinuityGachaButton;

        /// <summary>
        /// ステップアップガチャボタンの公開用プロパティ
        /// </summary>
        public Button StepUpGachaButton => stepUpGachaButton;

        /// <summary>
        /// ガチャの土台
        /// </summary>
        [SerializeField]
        private Image baseImage = default;

        /// <summary>
        /// ガチャの土台 オン時の用意
        /// </summary>
        [SerializeField]
        private Image gemGachaButtonOn = default;

        /// <summary>
        /// ガチャの土台 オフ時の表示
        /// </summary>
        [SerializeField]
        private Image gemGachaButtonDisable = default;

        /// <summary>
        /// ガチャの土台 オン時の連続
        /// </summary>
        [SerializeField]
        private Image gemContinuityGachaButtonOn = default;

        /// <summary>
        /// ガチャの土台 オフ時の連続
        /// </summary>
        [SerializeField]
        private Image gemContinuityGachaButtonDisable = default;

        /// <summary>
        /// Size pairs for the Gem "On" images in SetInactiveChoosePickupGachaDrawButton and
        /// SwitchGemBottonSprite. The Single pair (532 wide, 74 high) is used when the other
        /// button's payment is absent. The Double pair (262 wide, 97 high) is used when it is
        /// present.
        /// </summary>
        private float gachaButtonHeightSizeDouble = 97;

        private float gachaButtonHeightSizeSingle = 74;

        private float gachaButtonWidthSizeDouble = 262;

        private float gachaButtonWidthSizeSingle = 532;

        /// <summary>
        /// Makes Initialize idempotent, so repeated calls cannot register duplicate click handlers
        /// and subscriptions.
        /// </summary>
        private bool _initialized = false;
        /// <summary>
        /// The page model from Initialize. It supplies the tutorial, the gacha list, pickup
        /// entities and the draw-completed and refresh streams.
        /// </summary>
        private GachaPageModel _pageModel;
        /// <summary>
        /// Changing this value is what triggers the entity lookup and button switch. UniRx
        /// ReactiveProperty only notifies when the value changes, so calling SetButtons again with
        /// the same id does not rerun SwitchButtons.
        /// </summary>
        private ReactiveProperty<long> _currentGachaViewId = new ReactiveProperty<long>();

        /// <summary>
        /// Starts as an empty entity rather than null. After the first id notification it holds the
        /// matching gacha or null, and most methods below return early on null.
        /// </summary>
        private GachaViewEntity _currentGachaViewEntity = new GachaViewEntity();

        /// <summary>
        /// ガチャボタンのイメージのキャンセルトークン
        /// 次にガチャボタンが変わった時に前のトークンをキャンセルする
        /// </summary>
        CancellationTokenSource tokenSource = new CancellationTokenSource();

        /// <summary>
        /// ガチャのボタンがクリックされた時に呼ばれるDelegate
        /// </summary>
        private Func<GachaButtonType, Task> OnClick { get; set; }
        /// <summary>
        /// ガチャボタン押下タイプを通知するDelegate
        /// </summary>
        public Action<GachaTabType> OnGachaButton { get; set; }

        /// <summary>
        /// UiとScreenModelを結びつけます
        /// </summary>
        public void Initialize(GachaPageModel pageModel)
        {
            // Guards against a second call. Later calls keep the first page model and ignore the
            // new argument.
            if (_initialized) return;
            _initialized = true;
            _pageModel = pageModel;

            // ガチャ
            gemGachaButton.OnClick(async _ =>
            {
                // Each button maps to a fixed GachaButtonType. The step-up button instead derives
                // its type at click time from the current payment.
                await OnButtonClick(GachaButtonType.Gem);
            });
            // ガチャ（連続）
            gemContinuityGachaButton.OnClick(async _ =>
            {
                // チュートリアル演出中にボタンが無効化されている場合は処理を行わない
                if (_pageModel.Tutorial.IsBanButton(gemContinuityGachaButton))
                {
                    // Skips the click while the tutorial has banned this button. Only the Gem
                    // multi-draw button has this check.
                    return;
                }
                await OnButtonClick(GachaButtonType.GemContinuity);
            });
            // DMMポイントガチャ
            torvatraPointGachaButton.OnClick(async _ =>
            {
                await OnButtonClick(GachaButtonType.TorvatraPoint);
            });
            // DMMポイントガチャ(連続)
            torvatraPointContinuityGachaButton.OnClick(async _ =>
            {
                await OnButtonClick(GachaButtonType.TorvatraPointContinuity);
            });
            // ステップアップガチャ
            stepUpGachaButton.OnClick(async _ =>
            {
                // The step-up type comes from the first payment only. Its DrawCount picks single
                // or continuity, and its method type picks Gem or TorvatraPoint. For example,
                // DrawCount above SingleDrawCount with TorvatraPoint gives
                // AnonymousTorvatraPointContinuity.
                var payment = _currentGachaViewEntity.GachaPayment.First();
                GachaButtonType? clickedButtonType = null;
                if (payment.DrawCount == GachaConst.SingleDrawCount)
                {
                    clickedButtonType = (payment.PaymentMethodType == GachaPaymentMethodType.Gem) ?
                     GachaButtonType.AnonymousGem : GachaButtonType.AnonymousTorvatraPoint;
                }
                else if (payment.DrawCount > GachaConst.SingleDrawCount)
                {
                    clickedButtonType = (payment.PaymentMethodType == GachaPaymentMethodType.Gem) ?
                     GachaButtonType.AnonymousGemContinuity : GachaButtonType.AnonymousTorvatraPointContinuity;
                }
                await OnButtonClick(clickedButtonType.Value);
            });
            // OnInvokeMethodのイベントを受け取って関数実行
            _pageModel.Tutorial.OnInvokeMethod
                .Subscribe((GachaInvokeMethodInfo arg) =>
                {
                    // Tutorial scenarios call methods of this panel by name through reflection.
                    // Type.GetMethod(string) finds only public members, which is why
                    // SendGemMultiGachaButtonToScenario is public. If no method has that name,
                    // nothing is invoked.
                    if (arg == null) return;
                    var method = GetType().GetMethod(arg.MethodName);
                    // ObjectType is passed as the single argument when present. Otherwise the
                    // method is invoked with no arguments.
                    method?.Invoke(this, arg.ObjectType == null ? null : new object[] { arg.ObjectType });
                })
                .AddTo(this)
                .AddTo(_pageModel);

            // After any draw, the button states are recomputed, because prices, points and CanPlay
            // can change with a draw.
            _pageModel?.OnGachaDrawCompleted.Subscribe(_ =>
            {
                RefreshBottonState();
            }).AddTo(this);

            // Step-up gachas also rebuild their buttons after a draw, because SwitchButtons loads
            // the image from the step-up entity's ButtonResourceId, which can change as the step
            // advances.
            _pageModel?.OnGachaDrawCompleted.Where(_ => _currentGachaViewEntity != null && _currentGachaViewEntity.IsStepUpGacha).Subscribe(async _ =>
            {
                await SwitchButtons();
            }).AddTo(this);

            // Lets other code request a button state refresh without a draw.
            _pageModel?.RefreshGachaDrawButton.Subscribe(_ =>
            {
                RefreshBottonState();
            }).AddTo(this);

            // ReactiveProperty pushes its current value on subscribe, so this runs once here with
            // the initial id of 0. If no gacha has that id, the entity is null and SwitchButtons
            // only hides all roots.
            _currentGachaViewId.Subscribe(async gachaViewId =>
            {
                // FirstOrDefault leaves the entity null when the id is not in the current gacha
                // list. The null checks in SwitchButtons and RefreshBottonState rely on this.
                _currentGachaViewEntity = _pageModel
                     .CurrentGacha
                     .GetGachaList()
                     .Where(g => g.GachaViewSettingId == gachaViewId)
                     .FirstOrDefault();
                // SwitchButtons changes images and visibility but not enabled state.
                // RefreshBottonState does that, and is triggered separately.
                await SwitchButtons();
            });

            // Gives each draw button its own material copy and hover tint. This must cover every
            // button that SetColor will touch, so that tints do not leak between buttons sharing a
            // material.
            SetGachaButtonPointerEvent(torvatraPointContinuityGachaButton);
            SetGachaButtonPointerEvent(torvatraPointGachaButton);
            SetGachaButtonPointerEvent(gemGachaButton);
            SetGachaButtonPointerEvent(gemContinuityGachaButton);
            SetGachaButtonPointerEvent(stepUpGachaButton);
        }

        /// <summary>
        /// 各ガチャのボタンがクリックされた際に呼ばれる
        /// </summary>
        /// <param name="type">ガチャボタンのタイプ</param>
        private async Task OnButtonClick(GachaButtonType type)
        {
            // The client blocker scope is held until the awaited callback completes. The using
            // block releases it even if the callback throws. Clicks still enter the scope when no
            // callback is set.
            using (SceneModel.View.MakeClientBlockerScope())
            {
                // OnClick is null before SetButtons passes a handler and after OnUndeploy, and
                // then the click does nothing.
                if (OnClick != null) await OnClick.Invoke(type);
            }
        }

        /// <summary>
        /// Writes the "_Value" and "_MainColor" properties on the button image's material. Because
        /// SetGachaButtonPointerEvent copies the material first, this affects only this button.
        /// </summary>
        public void SetColor(Button button, float val, Color col)
        {
            button.image.material.SetFloat("_Value", val);
            button.image.material.SetColor("_MainColor", col);
        }

        public void SetGachaButtonPointerEvent(Button button)
        {
            // Instantiate on a Material makes a new copy, so later SetFloat and SetColor calls do
            // not change the shared asset or other buttons.
            button.image.material = Instantiate(button.image.material);
            // Hover flag shared by the enter, exit and update subscriptions of this one button.
            var active = false;
            // exitしたとき
            button.OnPointerExitAsObservable().Subscribe(ev =>
            {
                active = false;
            }).AddTo(this);
            // Enterしたとき
            button.OnPointerEnterAsObservable().Subscribe(ev =>
            {
                active = true;
            }).AddTo(this);
            // Runs every frame, but only while the button is interactable. The 0.5 grey that is
            // set when a button is disabled is therefore not overwritten until the button becomes
            // interactable again.
            button.UpdateAsObservable().Where(_ => button.interactable).Subscribe(ev =>
            {
                if (active)
                {
                    // A hovered button is tinted to 0.75 grey. An unhovered one is reset to white,
                    // which is also how a re-enabled button loses its 0.5 grey.
                    var col = new Color(0.75f, 0.75f, 0.75f);
                    SetColor(button, 0, col);

                }
                else
                {
                    var col = new Color(1, 1, 1);
                    SetColor(button, 0, col);
                }
            }).AddTo(this);
        }

        /// <summary>
        /// ボタンの明るさ変更
        /// </summary>
        public void RefreshBottonState()
        {
            // Does nothing until a gacha is selected, or when the selected id had no match.
            if (_currentGachaViewEntity == null) return;
            GachaPaymentEntity paymentForSinglePoint = null;
            GachaPaymentEntity paymentForMultiPoint = null;
            switch (_currentGachaViewEntity.GachaTabType)
            {
                case GachaTabType.GemGacha: // ジェムガチャ
                    // Gem tabs go through SwitchGemBottonSprite, which shows or hides each button
                    // by whether its payment exists, as well as setting its state.
                    GetPayments(out paymentForSinglePoint, out paymentForMultiPoint);
                    SwitchGemBottonSprite(paymentForSinglePoint, paymentForMultiPoint);
                    break;
                case GachaTabType.TorvatraPointGacha: // DMMガチャ
                    GetPayments(out paymentForSinglePoint, out paymentForMultiPoint);
                    // A missing payment counts as not playable, so its button is disabled.
                    var paymentForSinglePointState = paymentForSinglePoint?.CanPlay ?? false;
                    var paymentForMultiPointState = paymentForMultiPoint?.CanPlay ?? false;
                    SwitchGachaButtonState(paymentForSinglePointState, paymentForMultiPointState);
                    break;
                case GachaTabType.FriendPointGacha: // フレンドポイントガチャ
                    var friendPoint = ServerProvider.Model.Friend.GetSocialStatus();
                    // Without social status the friend point buttons are left as they are.
                    if (friendPoint == null) break;
                    GetPayments(out paymentForSinglePoint, out paymentForMultiPoint);
                    //　単発＆ポイント足りてるか
                    var isActiveToSinglePointDraw = paymentForSinglePoint?.CanPlay == true && paymentForSinglePoint?.Price <= friendPoint.FriendPoint;
                    //　連発＆ポイント足りてるか
                    var isActiveToMultiPointDraw = paymentForMultiPoint?.CanPlay == true && paymentForMultiPoint?.Price <= friendPoint.FriendPoint;
                    // Lifted comparison on a nullable Price is false when the payment is null. For
                    // example, a price of 200 against 150 friend points disables the button, while
                    // 150 against 150 enables it.
                    SwitchGachaButtonState(isActiveToSinglePointDraw, isActiveToMultiPointDraw);
                    break;
                case GachaTabType.AnonymousGacha: // 匿名ガチャ
                    // Uses only the first payment, the same one the step-up click handler reads.
                    var payment = _currentGachaViewEntity.GachaPayment.First();
                    // Gem step-up draws stay active by default. Only TORVATRA point payments are
                    // checked with CanPlay. Either kind is disabled once the step-up is finished.
                    var isActiveAnonymousGachaButton = true;
                    // DMMポイント字は購入可能か判定する
                    if (payment.PaymentMethodType == GachaPaymentMethodType.TorvatraPoint)
                    {
                        isActiveAnonymousGachaButton = payment?.CanPlay ?? false;
                    }
                    // The multi state is passed as false, but SwitchGachaButtonState sets no multi
                    // button for AnonymousGacha, so only the step-up button is affected.
                    SwitchGachaButtonState(isActiveAnonymousGachaButton && !_currentGachaViewEntity.GachaStepUpEntity.IsFinish, false);
                    break;
                case GachaTabType.ChooseGachaPickup: // ピックアップチョイスガチャ

                    // The pickup entity is looked up by GachaId, not by the view setting id.
                    var currentChoosePickupGachaEntity = _pageModel.GetCurrentChoosePickupGachaEntity(_currentGachaViewEntity.GachaId);
                    // ピックアップチョイスガチャのエンティティが取得できない場合処理を行わない
                    if (currentChoosePickupGachaEntity == null)
                    {
                        // Returns without touching the buttons, leaving the state that
                        // SwitchButtons set, which disables both buttons of each payment type it
                        // handled.
                        return;
                    }
                    var pickupPayments = _currentGachaViewEntity.GachaPayment;
                    // Each payment entry decides whether its method type's buttons are refreshed
                    // or disabled. GetPayments gives the same single and multi slots on every
                    // pass, because it reads the whole payment list.
                    foreach (var pickupPayment in pickupPayments)
                    {
                        // 各ボタンの支払情報取得
                        GetPayments(out paymentForSinglePoint, out paymentForMultiPoint);
                        // アイテムを取得していたかどうか
                        if (currentChoosePickupGachaEntity.isChoosen())
                        {
                            // These reuse the variables declared in the TorvatraPoint case. A
                            // switch shares one scope, so they are assigned here before being
                            // read.
                            paymentForSinglePointState = paymentForSinglePoint?.CanPlay ?? false;
                            paymentForMultiPointState = paymentForMultiPoint?.CanPlay ?? false;

                            // DMMポイントガチャのボタンのみ明るさを調整する。
                            if (pickupPayment.PaymentMethodType == GachaPaymentMethodType.TorvatraPoint)
                            {
                                SwitchGachaButtonState(paymentForSinglePointState, paymentForMultiPointState);
                            }
                            // ジェムのガチャボタンのみ明るさを調整する。
                            else if (pickupPayment.PaymentMethodType == GachaPaymentMethodType.Gem)
                            {
                                SwitchGemBottonSprite(paymentForSinglePoint, paymentForMultiPoint);
                            }
                        }
                        // アイテムを取得していない場合、暗く表示して、button機能をなくす
                        else
                        {
                            // Until a pickup item has been chosen, the buttons of this payment
                            // type are greyed and disabled.
                            SetInactiveChoosePickupGachaDrawButton(pickupPayment.PaymentMethodType, paymentForSinglePoint, paymentForMultiPoint);
                        }
                    }
                    break;
                case GachaTabType.Normal:
                case GachaTabType.Unknown:
                default:
                    break;
            }
        }

        /// <summary>
        /// ガチャの設定からボタン値段取得
        /// </summary>
        /// <param name="paymentForSingle"></param>
        /// <param name="paymentForMulti"></param>
        private void GetPayments(out GachaPaymentEntity paymentForSingle, out GachaPaymentEntity paymentForMulti)
        {
            // Both outs start null, so a null or empty list yields no payments for either slot.
            var paymentMethods = _currentGachaViewEntity.GachaPayment;
            paymentForSingle = null;
            paymentForMulti = null;
            if (paymentMethods == null || paymentMethods.Count < 1) return;
            foreach (var paymentMethod in paymentMethods)
            {
                var methodType = paymentMethod.PaymentMethodType;
                // Only Gem, TORVATRA point and friend point payments fill a slot. If several entries
                // share a draw count, the last one in the list wins.
                if (methodType != GachaPaymentMethodType.Gem && methodType != GachaPaymentMethodType.TorvatraPoint && methodType != GachaPaymentMethodType.FriendPoint)
                    continue;

                // The single slot takes entries whose DrawCount equals SingleDrawCount, and the
                // multi slot takes entries above it. Entries below SingleDrawCount fill neither
                // slot.
                if (paymentMethod.DrawCount == GachaConst.SingleDrawCount) paymentForSingle = paymentMethod;
                else if (paymentMethod.DrawCount > GachaConst.SingleDrawCount) paymentForMulti = paymentMethod;
            }
        }

        /// <summary>
        /// チュートリアルシナリオ進行時に使われ、対象の＜ボタン＞のクリックを許可します。
        /// 進行したいシナリオの引数に指定ボタン、MethodName に 本メソッド名を渡すと SendGemMultiGachaButtonToScenario 関数が動的に
        /// 実行され、指定した ＜ーボタン＞の Action（引数） として、 シナリオから設定された＜ボタン＞へのアクセスが可能となります。
        /// </summary>
        /// <param name="obj">＜ボタン＞へのアクセス Action（引数）</param>
        public void SendGemMultiGachaButtonToScenario(object obj)
        {
            (obj as Action<Button>)?.Invoke(GemMultiGachaButton);
        }

        /// <summary>
        /// ガチャボタンのセットアップとイベント設定を行います
        /// </summary>
        /// <param name="gachaViewId"></param>
        /// <param name="onClickButton"></param>
        public void SetButtons(long gachaViewId, Func<GachaButtonType, Task> onClickButton = null)
        {
            // Setting the value first starts the entity lookup. The handler is assigned right
            // after, so it is in place before any click can reach it.
            _currentGachaViewId.Value = gachaViewId;
            OnClick = onClickButton; 
        }

        private void ShowFriendPointGachaButtons(bool show)
        {
            friendPointGachaRoot.SetActive(show);
        }

        private void ShowGemButtons(bool show)
        {
            gemGachaRoot.SetActive(show);
        }

        private void ShowTorvatraPointButton(bool show)
        {
            torvatraPointGachaRoot.SetActive(show);
        }

        private void ShowStepUpGachaButtons(bool show)
        {
            stepUpGachaRoot.SetActive(show);
        }

        /// <summary>
        /// Used at the start of SwitchButtons, so a gacha with no match, a list tab or an unhandled
        /// tab type ends with every group hidden.
        /// </summary>
        private void HideAllButtons()
        {
            ShowFriendPointGachaButtons(false);
            ShowGemButtons(false);
            ShowTorvatraPointButton(false);
            ShowStepUpGachaButtons(false);
        }

        /// <summary>
        /// Rebuilds the visible button group for the current entity. The order is: hide everything,
        /// cancel earlier image loads, load an image per payment, then show the tab's root. Roots
        /// are shown only after all image awaits finish.
        /// </summary>
        public async Task SwitchButtons()
        {
            HideAllButtons();
            
            // リストボタンタイプのガチャは表示しない
            if (_currentGachaViewEntity == null) return;
            var gachaTabType = _currentGachaViewEntity.GachaTabType;
            // List-type gachas have no draw buttons, so they stay hidden.
            if (GachaTabType.List == gachaTabType) return;
            
            var payments = _currentGachaViewEntity.GachaPayment;
            // 前回の画像取得要求はキャンセルして、新しい要求を投げる
            RefreshCancelToken();
            // Images load one payment at a time. For example, a Gem gacha with a single and a
            // ten-draw payment loads the single button image, then the continuity button image.
            foreach (var payment in payments)
            {
                switch (gachaTabType)
                {
                    case GachaTabType.GemGacha:
                    case GachaTabType.FriendPointGacha:
                    case GachaTabType.AnonymousGacha:
                    case GachaTabType.TorvatraPointGacha:
                        // The multi flag is DrawCount above SingleDrawCount. It picks both the
                        // resource id and the target button.
                        await ChangeButtonSprite(gachaTabType, payment.DrawCount > GachaConst.SingleDrawCount, payment.IsDiscount);
                        break;
                    case GachaTabType.ChooseGachaPickup:
                        await ChangeButtonSpriteByPaymentType(payment.PaymentMethodType, payment.DrawCount > GachaConst.SingleDrawCount, payment.IsDiscount);
                        // Pickup gachas go by each payment's method type instead of the tab type,
                        // because one pickup gacha can offer both Gem and TorvatraPoint payments.
                        break;
                    default:
                        break;
                }
            }

            switch (gachaTabType)
            {
                case GachaTabType.TorvatraPointGacha:
                    ShowTorvatraPointButton(true);
                    break;
                case GachaTabType.GemGacha:
                    ShowGemButtons(true);
                    break;
                case GachaTabType.FriendPointGacha:
                    ShowFriendPointGachaButtons(true);
                    break;
                case GachaTabType.AnonymousGacha:
                    ShowStepUpGachaButtons(true);
                    break;
                // ピックアップチョイスガチャ完了ガチャの場合
                case GachaTabType.ChooseGachaPickup:
                    // No root is shown here, because ChangeButtonSpriteByPaymentType already shows
                    // the Gem or TORVATRA point root for each payment it handles.
                    break;
                default:
                    break;
            }
        }

        // ピックアップチョイスガチャが３回完了したガチャはいずれかのガチャを引いても
        // 支払が発生しないためボタンを無効化する
        private void SetInactiveChoosePickupGachaDrawButton(GachaPaymentMethodType paymentMethodType, GachaPaymentEntity paymentForSinglePoint, GachaPaymentEntity paymentForMultiPoint)
        {
            // Picks the single and continuity buttons for the payment method. Friend point and
            // other methods match no buttons, so they are left unchanged.
            Button button = null;
            Button buttonMulti = null;
            switch (paymentMethodType)
            {
                // ジェムガチャ
                case GachaPaymentMethodType.Gem:
                    button = gemGachaButton;
                    buttonMulti = gemContinuityGachaButton;
                    // 複数ボタンか単発ボタンかを判定する
                    var size_x = paymentForMultiPoint == null ? gachaButtonWidthSizeSingle : gachaButtonWidthSizeDouble;
                    var size_y = paymentForMultiPoint == null ? gachaButtonHeightSizeSingle : gachaButtonHeightSizeDouble;
                    gemGachaButtonOn.rectTransform.sizeDelta = new Vector2(size_x, size_y);

                    // 複数ボタンか単発ボタンかを判定する
                     var size_one_x = paymentForSinglePoint == null ? gachaButtonWidthSizeSingle: gachaButtonWidthSizeDouble;
                     var size_one_y = paymentForSinglePoint == null ? gachaButtonHeightSizeSingle : gachaButtonHeightSizeDouble;
                     gemContinuityGachaButtonOn.rectTransform.sizeDelta = new Vector2(size_one_x, size_one_y);
                    break;
                // DMMポイントガチャ
                case GachaPaymentMethodType.TorvatraPoint:
                    button = torvatraPointGachaButton;
                    buttonMulti = torvatraPointContinuityGachaButton;
                    break;
                // フレンドポイントガチャの場合
                default:
                    break;
            }

            if (null != button)
            {
                // Turning off raycastTarget as well as interactable stops the image from receiving
                // pointer events. The hover updater also stops, because it runs only while the
                // button is interactable.
                button.image.raycastTarget = false;
                button.interactable = false;
                SetColor(button, 0f, new Color(0.5f, 0.5f, 0.5f));
            }
            if (null != buttonMulti)
            {
                buttonMulti.image.raycastTarget = false;
                buttonMulti.interactable = false;
                SetColor(buttonMulti, 0f, new Color(0.5f, 0.5f, 0.5f));
            }
        }

        /// <summary>
        /// OTAから画像を取得して画像を差し替える
        /// </summary>
        /// <param name="resourceId"></param>
        /// <param name="targetButton"></param>
        /// <returns></returns>
        private async Task SetButtonImage(string resourceId, Button targetButton)
        {
            // OTA情報を取得できない場合がある。
            // 取得エラー時はデフォルトサイズの通常ボタンのテクスチャが表示される。
            resourceId = string.IsNullOrEmpty(resourceId) ? string.Empty : resourceId;
            // テクスチャの取得;
            await GachaButtonImageSetting.CreateInstance(resourceId)
                .SetButtonImage(targetButton, tokenSource.Token);
        }
        /// <summary>
        /// サバから送られて来たResoureIdを取得。 ガチャリストかガチャの種類によってリストから選択
        /// </summary>
        /// <param name="singleId"></param>
        /// <param name="multiId"></param>
        /// <param name="isMulti"></param>
        /// <returns></returns>
        private string GetResourceId(string singleId, string multiId, bool isMulti)
        {
            // Picks the multi-draw id when isMulti is true, and the single-draw id otherwise.
            return !isMulti ? singleId : multiId;
        }

        /// <summary>
        /// OTAから取得したグローブのリソースIDを使ってボタンUIの画像を差し替える
        /// </summary>
        /// <param name="paymentType">支払方法のタイプ</param>
        /// <param name="isMulti">true:連続ガチャ</param>
        /// <param name="isDiscount">true:割引ガチャ</param>
        /// <returns></returns>
        private async Task ChangeButtonSpriteByPaymentType(GachaPaymentMethodType paymentType, bool isMulti, bool isDiscount)
        {
            // 取得して来たリソースのIDを使ってOTAから画像を差し替える
            string resourceId = GetResourceId(_currentGachaViewEntity.SingleButtonResourceId, _currentGachaViewEntity.MultipleButtonResourceId, isMulti);
            // Discount images are used only outside the tutorial. For example, isMulti true and
            // isDiscount true with no tutorial active selects MultipleButtonDiscountResourceId.
            if (isDiscount && !TutorialInfo.Instance.IsTutorialActive())
            {
                resourceId = GetResourceId(_currentGachaViewEntity.SingleButtonDiscountResourceId, _currentGachaViewEntity.MultipleButtonDiscountResourceId, isMulti);
            }

            switch (paymentType)
            {
                case GachaPaymentMethodType.Gem:
                    // Gem pickup payments show the whole Gem root. Whether each Gem button is
                    // visible is decided later, in SwitchGemBottonSprite.
                    await SetButtonImage(resourceId, isMulti ? gemContinuityGachaButton : gemGachaButton);
                    ShowGemButtons(true);
                    break;
                case GachaPaymentMethodType.TorvatraPoint:
                    await SetButtonImage(resourceId, isMulti ? torvatraPointContinuityGachaButton : torvatraPointGachaButton);
                    //　ガチャ対象のグループを表示する
                    torvatraPointGachaButton.gameObject.SetActive(_currentGachaViewEntity.GachaPayment.Any(p => p.PaymentMethodType == paymentType && p.DrawCount == GachaConst.SingleDrawCount));
                    torvatraPointContinuityGachaButton.gameObject.SetActive(_currentGachaViewEntity.GachaPayment.Any(p => p.PaymentMethodType == paymentType && p.DrawCount > GachaConst.SingleDrawCount));
                    ShowTorvatraPointButton(true);
                    break;
                default:
                    break;
            }
            GachaPaymentEntity paymentForSinglePoint = null;
            GachaPaymentEntity paymentForMultiPoint = null;
            // ガチャの設定情報からボタンの値段を取得する
            GetPayments(out paymentForSinglePoint, out paymentForMultiPoint);
            // 「既にピックアップガチャを引いている場合」操作不能時の挙動のために値段を引数に渡す
            SetInactiveChoosePickupGachaDrawButton(paymentType, paymentForSinglePoint, paymentForMultiPoint);
        }

        /// <summary>
        /// OTAから取得したグローブのリソースIDを使ってボタンUIの画像を差し替える
        /// </summary>
        /// <param name="gachaTabType">ガチャのタイプ</param>
        /// <param name="isMulti">true:連続ガチャ</param>
        /// <param name="isDiscount">true:割引ガチャ</param>
        /// <returns></returns>
        private async Task ChangeButtonSprite(GachaTabType gachaTabType, bool isMulti, bool isDiscount)
        {
            // 取得して来たリソースのIDを使ってOTAから画像を差し替える
            string resourceId = GetResourceId(_currentGachaViewEntity.SingleButtonResourceId, _currentGachaViewEntity.MultipleButtonResourceId, isMulti);
            // Same discount rule as ChangeButtonSpriteByPaymentType. The tutorial always uses the
            // regular images.
            if (isDiscount && !TutorialInfo.Instance.IsTutorialActive())
            {
                resourceId = GetResourceId(_currentGachaViewEntity.SingleButtonDiscountResourceId, _currentGachaViewEntity.MultipleButtonDiscountResourceId, isMulti);
            }

            switch (gachaTabType)
            {
                case GachaTabType.TorvatraPointGacha:
                    await SetButtonImage(resourceId, isMulti ? torvatraPointContinuityGachaButton : torvatraPointGachaButton);
                    //　ガチャ対象のグループを表示する
                    torvatraPointGachaButton.gameObject.SetActive(_currentGachaViewEntity.GachaPayment.Any(p => p.DrawCount == GachaConst.SingleDrawCount));
                    torvatraPointContinuityGachaButton.gameObject.SetActive(_currentGachaViewEntity.GachaPayment.Any(p => p.DrawCount > GachaConst.SingleDrawCount));
                    break;
                case GachaTabType.GemGacha:
                    await SetButtonImage(resourceId, isMulti ? gemContinuityGachaButton : gemGachaButton);
                    break;
                case GachaTabType.AnonymousGacha:
                    // Step-up gachas ignore the single and multi ids and use the step-up entity's
                    // own resource id. Each payment entry reloads the same image onto the one
                    // step-up button.
                    var gachaStepUpEntity = _currentGachaViewEntity.GachaStepUpEntity;
                    var stepUpResourceId = gachaStepUpEntity.ButtonResourceId;
                    await SetButtonImage(stepUpResourceId, StepUpGachaButton);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// ガチャボタンを明るくしたりする
        /// </summary>
        /// <param name="_paymentForSinglePointState"></param>
        /// <param name="_paymentForMultiPointState"></param>
        private void SwitchGachaButtonState(bool _paymentForSinglePointState, bool _paymentForMultiPointState)
        {
            Button button = null;
            Button buttonMulti = null;

            // The buttons are chosen by the tab type of the current entity, not by payment type.
            // Tab types not listed here change nothing.
            switch (_currentGachaViewEntity.GachaTabType)
            {
                case GachaTabType.TorvatraPointGacha:
                // Pickup gachas map to the TORVATRA buttons. Gem buttons are handled in
                // SwitchGemBottonSprite.
                case GachaTabType.ChooseGachaPickup:
                    button = torvatraPointGachaButton;
                    buttonMulti = torvatraPointContinuityGachaButton;
                    break;
                case GachaTabType.AnonymousGacha:
                    button = StepUpGachaButton;
                    break;

                case GachaTabType.List:
                default:
                    break;
            }
            if (null != button)
            {
                // A false state greys the button with the value 0, because default for float is 0.
                // A true state only re-enables the button and leaves the tint to the hover
                // updater, which restores white.
                var singleState = _paymentForSinglePointState == true;
                button.image.raycastTarget = singleState;
                button.interactable = singleState;
                if (!singleState) SetColor(button, default, new Color(0.5f, 0.5f, 0.5f));
            }
            if (null != buttonMulti)
            {
                var multiState = _paymentForMultiPointState == true;
                buttonMulti.image.raycastTarget = multiState;
                buttonMulti.interactable = multiState;
                if (!multiState) SetColor(buttonMulti, default, new Color(0.5f, 0.5f, 0.5f));
            }
        }

        /// <summary>
        /// ガチャのジェムボタンを表示/非表示
        /// </summary>
        private void SwitchGemBottonSprite(GachaPaymentEntity paymentForSinglePoint, GachaPaymentEntity paymentForMultiPoint)
        {
            // The On images are shown and the Disable images hidden on every call, including
            // during the tutorial.
            gemGachaButtonOn.gameObject.SetActive(true);
            gemGachaButtonDisable.gameObject.SetActive(false);
            gemContinuityGachaButtonOn.gameObject.SetActive(true);
            gemContinuityGachaButtonDisable.gameObject.SetActive(false);

            // チュートリアル中は変更しない
            if (TutorialInfo.Instance.IsTutorialActive()) return;

            // 単発ガチャ状態
            gemGachaButton.gameObject.SetActive(paymentForSinglePoint != null);
            if (paymentForSinglePoint != null)
            {
                gemGachaButton.image.raycastTarget = paymentForSinglePoint.CanPlay;
                gemGachaButton.interactable = paymentForSinglePoint.CanPlay;
                if (!paymentForSinglePoint.CanPlay)
                {
                    SetColor(gemGachaButton, default, new Color(0.5f, 0.5f, 0.5f));
                }
            }

            // Without a multi payment, the single button's On image is set to the Single size, 532
            // by 74. When a multi payment exists, the size is left as it was.
            if (paymentForMultiPoint == null)
            {
                gemGachaButtonOn.rectTransform.SetWidth(gachaButtonWidthSizeSingle, false);
                gemGachaButtonOn.rectTransform.SetHeight(gachaButtonHeightSizeSingle, false);
            }

            // 連続ガチャ状態
            gemContinuityGachaButton.gameObject.SetActive(paymentForMultiPoint != null);
            if (paymentForMultiPoint != null)
            {
                gemContinuityGachaButton.image.raycastTarget = paymentForMultiPoint.CanPlay;
                gemContinuityGachaButton.interactable = paymentForMultiPoint.CanPlay;
                if (!paymentForMultiPoint.CanPlay)
                {
                    SetColor(gemContinuityGachaButton, default, new Color(0.5f, 0.5f, 0.5f));
                }
            }
        }

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Nothing to prepare on deploy. Setup happens in Initialize and SetButtons.
            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
            // Dropping the callback makes later clicks do nothing in OnButtonClick. The
            // subscriptions stay until the component or page model is disposed.
            OnClick = null;
        }

        private void RefreshCancelToken()
        {
            // Cancels the old source before replacing it, so loads started earlier see
            // cancellation while new loads use the fresh token.
            tokenSource.Cancel();
            tokenSource = new CancellationTokenSource();
        }

    }
}
