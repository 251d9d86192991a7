/*
 * Fills the confirmation panel for using a gacha ticket on one chosen unit and binds its buttons.
 * Refresh copies the callbacks from the show parameters and builds an empty unit entity from the
 * unit ID to get an icon and a name. It then writes the description and the before and after
 * amounts, and binds cancel and OK. Pressing OK calls OnClickOk with the payment and unit ID, then
 * OnClick, then hides the parent dialog, unless the tutorial has banned that button. Undeploy
 * clears the stored parameters and the OK callback.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Gacha
{
    /// <summary>
    /// 指定召喚確認ダイアログパネル
    /// </summary>
    public class GachaChoosenConfirmationDialogPanel : DialogPanelBase<GachaChoosenConfirmationDialog, GachaChoosenConfirmationDialog.ShowParameterType>
    {
        /// <summary>
        /// 説明文
        /// </summary>
        [SerializeField]
        private Text descriptionText;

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
        /// アイコンの親
        /// </summary>
        [SerializeField]
        private GameObject itemIconArea;

        /// <summary>
        /// 消費前の保有量テキスト
        /// </summary>
        [SerializeField]
        private Text beforeAmountText;

        /// <summary>
        /// 消費後の保有量テキスト
        /// </summary>
        [SerializeField]
        private Text afterAmountText;

        /// <summary>
        /// 説明文フォーマット
        /// </summary>
        private static readonly string descriptionFormat = "ガチャチケットを1枚使って\n{0}\nを召喚しますか？";

        /// <summary>
        /// 保有数文字列
        /// </summary>
        private static readonly string beforeAmountFormat = "所持数 {0}";

        /// <summary>ダイアログを閉じる時のアニメーションを有効にする</summary>
        public override bool UseDialogFrame => true;

        /// <summary>
        /// 渡された引数
        /// </summary>
        private GachaChoosenConfirmationDialog.ShowParameterType _param;

        /// <summary>
        /// OKボタンを押した時の挙動
        /// </summary>
        public Action OnClick { get; set; }



        /// <summary>
        /// OKボタンを押した時の挙動
        /// </summary>
        public Action<GachaPaymentEntity, long?> OnClickOk { get; set; }

        /// <summary>
        /// Closeボタンを押した時の挙動
        /// </summary>
        public Action<GachaPaymentEntity> OnClickClose { get; set; }

        /// <summary>
        /// ガチャ(ラインナップ)更新関数
        /// </summary>
        /// <param name="param"><see cref="GachaChoosenConfirmationDialog.ShowParameterType"/></param>
        public void Refresh(GachaChoosenConfirmationDialog.ShowParameterType param)
        {
            _param = param;

            OnClick = _param.OnClick;

            OnClickOk = _param.OnClickOk;

            Title = "確認";

            var payment = _param.Payment;

            // The entity is created from the ID alone and is used only to supply an icon and a
            // display name.
            var unit = UnitService.Instance.CreateEmptyUnitEntity(_param.UnitId);


            // The icon is parented under the icon area on each Refresh. Passing false to SetParent
            // keeps its local layout instead of its world position.
            var unitIcon = UnitIcon.GetInstance(unit);

            unitIcon.transform.SetParent(itemIconArea.transform, false);
            itemIconArea.SetActive(true);

            var unitId = unit.UnitId;

            descriptionText.text = string.Format(descriptionFormat, unit.GetName());
            // The before amount goes through beforeAmountFormat and the after amount is shown as a
            // bare number. For example, BeforeAmount 5 and AfterAmount 4 show "所持数 5" and "4".
            beforeAmountText.text = string.Format(beforeAmountFormat, _param.BeforeAmount);

            afterAmountText.text = _param.AfterAmount.ToString();

            var ticketAmount = _param.BeforeAmount;

            // The before amount is passed in as ticketAmount. The unit ID is passed on so the OK
            // handler can hand it back through OnClickOk.
            Bind(_param.GachaPageModel, payment, ticketAmount, (long)unitId);


        }

        /// <summary>
        /// ボタンに処理をバインドする
        /// </summary>
        /// <param name="model"><see cref="GachaPageModel"/></param>
        /// <param name="payment"><see cref="GachaPaymentEntity"/></param>
        /// <param name="ticketAmount">消費前のガチャチケット量</param>
        /// <param name="unitId">対象ユニットIID</param>
        private void Bind(GachaPageModel model, GachaPaymentEntity payment, long ticketAmount, long unitId)
        {
            // Cancel only hides the dialog and runs no callback.
            cancelButton.OnCancel(_ => _parentDialog.Hide());

            okButton.OnClick(async _ =>
            {
                // While the tutorial bans this button, a press does nothing at all, and the dialog
                // is not even hidden.
                if (model.Tutorial.ButtonClickBanList.Contains(okButton)) return;

                // OnClickOk runs before OnClick, and both run before the dialog is hidden.
                OnClickOk?.Invoke(payment, unitId);
                OnClick?.Invoke();
                _parentDialog.Hide();
            });

        }

        /// <summary>
        /// Nothing is set up at deploy time, because all binding happens in Refresh.
        /// </summary>
        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
            _param = null;
            OnClickOk = null;
        }
    }
}
