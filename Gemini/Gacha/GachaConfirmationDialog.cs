/*
 * Top-level component of the dialog that asks for confirmation before a gacha draw. It deploys its
 * panel once and, on each show, passes the parameters to the panel's Refresh. If no panel exists
 * yet, the parameters are dropped. ShowParameterType must be built with both a payment and a page
 * model, and it takes its title and price from the payment.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Gacha
{
    /// <summary>
    /// ガチャ決定確認ダイアログトップ
    /// </summary>
    public class GachaConfirmationDialog : DialogComponentBase<GachaConfirmationDialog.ShowParameterType>
    {
        [SerializeField]
        private GachaConfirmationDialogPanel gachaConfirmationDialogPanelPrefab;

        private GachaConfirmationDialogPanel _gachaConfirmationDialogPanel;

        protected override async Task OnDialogDeploy()
        {
            // A panel already held is reused instead of being deployed again.
            if (null == _gachaConfirmationDialogPanel)
            {
                _gachaConfirmationDialogPanel = await gachaConfirmationDialogPanelPrefab.Deploy(
                    gachaConfirmationDialogPanelPrefab, this, new LayoutOption());
            }

            
        }
        /// <summary>
        /// ガチャがキャンセルされたとき
        /// </summary>
        protected override void OnDialogHide()
        {
        }

        protected override void OnDialogShow(ShowParameterType param)
        {
            if (null != _gachaConfirmationDialogPanel)
            {
                // The panel's Refresh reads every field from param, so a fully set-up parameter
                // object is expected here.
                _gachaConfirmationDialogPanel.Refresh(param);
            }
        }

        protected override void OnDialogUndeploy()
        {
            _gachaConfirmationDialogPanel = null;
        }

        /// <summary>
        /// ガチャ確認ダイアログの引数
        /// </summary>
        public class ShowParameterType
        {
            public Action<GachaPaymentEntity,long?> OnClickOk { get; set; }
            public long BeforeAmount { get; set; }
            public long AfterAmount { get; set; }

            public GachaPaymentEntity Payment { get; private set; }

            /// <summary>
            /// Title and Price read through to Payment on every access, so they follow the payment
            /// object's current values.
            /// </summary>
            public string Title => Payment.GachaName;
            public int Price => Payment.Price;

            /// <summary>
            /// When set, the panel hides the possession amounts and shows the plain draw question
            /// instead.
            /// </summary>
            public bool IsTutorial { get; set; }
            public GachaPageModel GachaPageModel { get; private set; }

            /// <summary>
            /// Both arguments are required, and a null in either throws ArgumentException. After
            /// construction, Payment and GachaPageModel are never null.
            /// </summary>
            public ShowParameterType(GachaPaymentEntity payment,GachaPageModel pageModel)
            {
                if (null == payment)
                {
                    throw new ArgumentException("payment is null");
                }
                if(null == pageModel)
                {
                    throw new ArgumentException("pageModel is null");
                }
                Payment = payment;
                GachaPageModel = pageModel;
            }
        }
    }
}
