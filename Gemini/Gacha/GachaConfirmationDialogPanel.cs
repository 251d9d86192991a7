/*
 * Fills the gacha draw confirmation panel and binds its buttons, including hooks driven by the
 * tutorial. On deploy, Bind looks up the gacha page model and sets cancel to hide the dialog. It
 * also sets OK to call OnClickOk with the payment and a null unit ID before hiding, and subscribes
 * to the tutorial's method-invoke stream. Refresh picks the currency name and amount text from the
 * payment method and writes the before and after possession counts. It switches to a plain
 * question when the price is zero or less, or in the tutorial. Undeploy clears the stored
 * parameters and the OK callback.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Service;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Gacha
{
    /// <summary>
    /// ガチャ決定確認ダイアログパネル
    /// </summary>
    public class GachaConfirmationDialogPanel : DialogPanelBase<GachaConfirmationDialog, GachaConfirmationDialog.ShowParameterType>
    {
        /// <summary>
        /// 説明文
        /// </summary>
        [SerializeField]
        private Text descriptionText;

        /// <summary>
        /// 支払いの関する枠
        /// </summary>
        [SerializeField]
        private GameObject possessionRoot;

        /// <summary>
        /// 支払い前の所持数
        /// </summary>
        [SerializeField]
        private Text possessionBeforeText;

        /// <summary>
        /// 支払い後の所持数
        /// </summary>
        [SerializeField]
        private Text possessionAfterText;

        /// <summary>
        /// キャンセルボタン
        /// </summary>
        [SerializeField]
        private Button cancelButton;

        /// <summary>
        /// OKボタン
        /// </summary>
        [SerializeField]
        private Button okButton;

        /// <summary>
        /// 説明文フォーマット
        /// </summary>
        private static readonly string descriptionFormat = "{0}を{1}使ってガチャを引きますか？";

        /// <summary>ダイアログを閉じる時のアニメーションを有効にする</summary>
        public override bool UseDialogFrame => true;

        /// <summary>
        /// 渡された引数
        /// </summary>
        private GachaConfirmationDialog.ShowParameterType _param;

        /// <summary>
        /// OKボタンを押した時の挙動
        /// </summary>
        public Action<GachaPaymentEntity,long?> OnClickOk { get; set; }

        /// <summary>
        /// ガチャ(ラインナップ)更新関数
        /// </summary>
        /// <param name="param"><see cref="GachaConfirmationDialog.ShowParameterType"/></param>
        public void Refresh(GachaConfirmationDialog.ShowParameterType param)
        {
            _param = param;

            // The callback is copied on every Refresh, and the OK handler bound at deploy reads it
            // when pressed, so the latest show's callback is the one that runs.
            OnClickOk = _param.OnClickOk;

            Title = _param.Title;

            var payment = _param.Payment;

            var paymentMethodName = "";

            var paymentMethodType = payment.PaymentMethodType;

            // Each payment method formats its own amount. Friend points print "FP" and the price
            // with an FP suffix. Tickets use the page model's next draw count with a sheet counter
            // instead of the price. Items multiply the price by the draw count with a piece
            // counter, so price 2 and draw count 10 gives "20個". A method not listed here leaves
            // the description text as it was.
            switch (paymentMethodType)
            {
                case GachaPaymentMethodType.SoulStone:
                    paymentMethodName = "冥霊石";
                    descriptionText.text = string.Format(descriptionFormat, paymentMethodName, _param.Price);
                    break;
                case GachaPaymentMethodType.PaidSoulStone:
                    paymentMethodName = "冥霊石(有償)";
                    descriptionText.text = string.Format(descriptionFormat, paymentMethodName, _param.Price);
                    break;
                case GachaPaymentMethodType.TORVATRAPoint:
                    paymentMethodName = "DMMポイント";
                    descriptionText.text = string.Format(descriptionFormat, paymentMethodName, _param.Price);
                    break;
                case GachaPaymentMethodType.FriendPoint:
                    paymentMethodName = "フレンドポイント";
                    descriptionText.text = string.Format(descriptionFormat, "FP", _param.Price+"FP");
                    break;
                case GachaPaymentMethodType.Ticket:
                    paymentMethodName = "ガチャチケット";
                    descriptionText.text = string.Format(descriptionFormat, paymentMethodName, _param.GachaPageModel.nextGachaDrawCount + "枚");
                    break;
                case GachaPaymentMethodType.Item:
                    // The item's display name comes from the item master, looked up by item type,
                    // sub ID and price.
                    paymentMethodName = ItemService.Instance.GetMasterItem(payment.ItemType,payment.SubId, payment.Price).Name;
                    descriptionText.text = string.Format(descriptionFormat, paymentMethodName, _param.Price * _param.GachaPageModel.nextGachaDrawCount + "個");
                    break;
            }

            // The amounts are written even when the possession area is hidden just below.
            possessionBeforeText.text = _param.BeforeAmount.ToString();
            possessionAfterText.text = _param.AfterAmount.ToString();


            // チュートリアル用に0枚消費の場合の決済方法を変える
            if(payment.Price <= 0 || _param.IsTutorial)
            {
                possessionRoot.gameObject.SetActive(false);
                descriptionText.text = "ガチャを引きますか？";
            }
        }

        /// <summary>
        /// ボタンに処理をバインドする
        /// </summary>
        /// <param name="model"><see cref="SceneModel"/></param>
        private void Bind(SceneModel model)
        {
            // The page model is found by type through SceneModel.FindModel rather than taken from
            // the model argument.
            var gachaModel = SceneModel.FindModel<GachaPageModel>();

            cancelButton.OnCancel(_ => _parentDialog.Hide());

            // OKボタン
            okButton.OnClick(_ =>
            {
                // チュートリアル用ボタン制御中かどうか
                if (gachaModel.Tutorial.ButtonClickBanList.Contains(okButton)) return;

                // The unit ID is passed as null because no single unit is chosen in this dialog.
                OnClickOk?.Invoke(_param.Payment,null);
                _parentDialog.Hide();
            });

            // チュートリアル用メソッドインボーク呼び出し
            gachaModel.Tutorial.OnInvokeMethod
                .Subscribe(arg =>
                {
                    // Null events are ignored. The subscription is tied to both this panel's
                    // lifetime and the page model through the two AddTo calls.
                    if (arg == null) return;

                    // The tutorial names a public method of this panel, which reflection looks up
                    // on the runtime type, and nothing happens if no such method exists. When
                    // ObjectType is present it is passed as the single argument; otherwise the
                    // method is called with no arguments.
                    var methodInfo = GetType().GetMethod(arg.MethodName);
                    var parameters = arg.ObjectType != null ? new object[] { arg.ObjectType } : null;
                    methodInfo?.Invoke(this, parameters);
                })
                .AddTo(this)
                .AddTo(gachaModel);
        }

        // チュートリアル用OKボタン送信関数
        public void SendGachaConfirmationDialogPanelOkButtonToScenario(object obj)
        {
            (obj as Action<Button>)?.Invoke(okButton);
        }

        /// <summary>
        /// Binding runs once here and not in Refresh, so later shows reuse the same handlers. Those
        /// handlers read _param and OnClickOk at the moment of the press.
        /// </summary>
        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // ボタンに処理をバインド
            Bind(deployer.SceneModel);
            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
            // The button handlers stay bound after undeploy, but the values they read are cleared
            // here.
            _param = null;
            OnClickOk = null;
        }
    }
}
