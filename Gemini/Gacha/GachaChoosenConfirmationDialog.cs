/*
 * Top-level component of the confirmation dialog for summoning one chosen unit. It holds a single
 * panel and forwards each show call to it. The panel is deployed on the first deploy and reused
 * after that. OnDialogShow passes the parameters to the panel's Refresh, and undeploy drops the
 * reference so the next deploy builds a new panel. ShowParameterType carries the unit, the before
 * and after amounts, the page model and the callbacks run on OK.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Service;
using GeServerAgent.Security;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Gacha
{
    /// <summary>
    /// 指定召喚確認ダイアログトップ
    /// </summary>
    public class GachaChoosenConfirmationDialog : DialogComponentBase<GachaChoosenConfirmationDialog.ShowParameterType>
    {
        [SerializeField]
        private GachaChoosenConfirmationDialogPanel gachaChoosenConfirmationDialogPanelPrefab;

        private GachaChoosenConfirmationDialogPanel _gachaChoosenConfirmationDialogPanel;

        /// <summary>
        /// 初回表示時に一度だけ呼ばれる(非同期可能)
        /// </summary>
        /// <returns>終了待機用の<see cref="Task"/></returns>
        protected override async Task OnDialogDeploy()
        {
            // The null check stops a repeated deploy from creating a second panel while one is
            // still held.
            if (null == _gachaChoosenConfirmationDialogPanel)
            {
                _gachaChoosenConfirmationDialogPanel = await gachaChoosenConfirmationDialogPanelPrefab.Deploy(
                    gachaChoosenConfirmationDialogPanelPrefab, this, new LayoutOption());
            }
        }

        /// <summary>
        /// ガチャがキャンセルされたとき
        /// </summary>
        protected override void OnDialogHide()
        {
        }

        /// <summary>
        /// ダイアログが開くとき
        /// </summary>
        /// <param name="param"><see cref="ShowParameterType"/></param>
        protected override void OnDialogShow(ShowParameterType param)
        {
            // If no panel has been deployed yet, the show parameters are dropped rather than kept
            // for later.
            if (null != _gachaChoosenConfirmationDialogPanel)
            {
                _gachaChoosenConfirmationDialogPanel.Refresh(param);
            }
        }

        protected override void OnDialogUndeploy()
        {
            _gachaChoosenConfirmationDialogPanel = null;
        }

        /// <summary>
        /// ガチャ確認ダイアログの引数
        /// </summary>
        public class ShowParameterType
        {
            public long UnitId { get; set; }

            public Action OnClick { get; set; }

            /// <summary>
            /// Receives the payment and the chosen unit ID when OK is pressed.
            /// </summary>
            public Action<GachaPaymentEntity, long?> OnClickOk { get; set; }

            public long BeforeAmount { get; set; }
            public long AfterAmount { get; set; }

            public GachaPaymentEntity Payment { get; private set; }

            public GachaPageModel GachaPageModel { get; set; }

            /// <summary>
            /// A payment is required, so a null payment throws ArgumentException and Payment is
            /// never null after construction. Every other property keeps its default until the
            /// caller sets it.
            /// </summary>
            public ShowParameterType(GachaPaymentEntity payment)
            {
                if (null == payment)
                {
                    throw new ArgumentException("payment is null");
                }
                Payment = payment;
            }


        }
    }
}
