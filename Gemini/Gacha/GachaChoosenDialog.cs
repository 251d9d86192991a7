/*
 * Top-level component of the dialog that lists the units that can be picked for a chosen-unit
 * summon. The panel is deployed once, centred, and scaled down on screens wider than 16:9.
 * OnDialogShow only stores the parameters, so the caller must then await Refresh. Refresh copies
 * the ticket amounts and close callback onto the panel and loads the lineup with the payment and
 * the OK callback. Undeploy clears both the panel and the stored parameters, so Refresh needs a
 * show after deploy.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using UnityEngine;

namespace Gemini.Gacha
{
    /// <summary>
    /// 指定召喚ダイアログトップ
    /// </summary>
    public class GachaChoosenDialog : DialogComponentBase<GachaChoosenDialog.ShowParameterType>
    {
        [SerializeField] private GachaChoosenDialogPanel gachaChoosenDialogPanelPrefab;

        private GachaChoosenDialogPanel _gachaChoosenDialogPanel;

        private ShowParameterType _param;

        protected override async Task OnDialogDeploy()
        {
            if (null == _gachaChoosenDialogPanel)
            {
                _gachaChoosenDialogPanel = await gachaChoosenDialogPanelPrefab.Deploy(gachaChoosenDialogPanelPrefab, this,
                    new LayoutOption {UseCenterAnchor = true});

                // A screen wider than 16:9, such as 2560x1080, gets the fixed
                // SCALE_FOR_WIDE_SCREEN. A 16:9 screen keeps the panel as deployed.
                if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
                {
                    _gachaChoosenDialogPanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                }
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
            // The parameters are only stored here, and nothing reaches the panel until Refresh is
            // called.
            _param = param;
        }

        public async Task Refresh()
        {
            // These values are copied each time Refresh runs, so changes to the parameter object
            // take effect only on the next Refresh.
            _gachaChoosenDialogPanel.TicketAmount = _param.TicketAmount;
            _gachaChoosenDialogPanel.AfterAmount = _param.AfterAmount;
            _gachaChoosenDialogPanel.OnClickClose = _param.OnClickClose;

            await _gachaChoosenDialogPanel.LoadLineupData(_param.Payment, _param.OnClickOk);
        }

        protected override void OnDialogUndeploy()
        {
            _gachaChoosenDialogPanel = null;
            // Clearing _param along with the panel means a later Refresh has nothing to read until
            // the next show.
            _param = null;
        }

        public class ShowParameterType
        {
            public Action OnClickUnit { get; set; }
            public long TicketAmount { get; set; }
            public long AfterAmount { get; set; }
            public Action OnClickClose { get; set; }
            public GachaPaymentEntity Payment { get; set; }
            public Action<GachaPaymentEntity, long?> OnClickOk { get; set; }
        }
    }
}
