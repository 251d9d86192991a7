/*
 * Hosts the rarity probability panel as a dialog. Deploy creates the panel once and scales it up
 * on screens wider than 16:9, show stores the caller's parameters, and Refresh passes the close
 * callback and payment id on to the panel. Refresh needs both the deploy and the show step to have
 * run first, since it reads the panel and the stored parameters without checks.
 */
using System;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using UnityEngine;

namespace Gemini.Gacha
{
    public class GachaLineupDialog : DialogComponentBase<GachaLineupDialog.ShowParameterType>
    {
        public class ShowParameterType
        {
            public System.Action OnClickClose { get; set; }
            public long PaymentId { get; set; }
        }

        [SerializeField]
        GachaLineupDialogPanel gachaLineupDialogPanelPrefab;

        private GachaLineupDialogPanel _gachaLineupDialogPanel;
        private ShowParameterType _param;

        protected override async Task OnDialogDeploy()
        {
            // Guarded so a second deploy reuses the existing panel; undeploy clears the reference,
            // so the next deploy creates a new one.
            if( this._gachaLineupDialogPanel == null )
            {
                var panel = await gachaLineupDialogPanelPrefab.Deploy<GachaLineupDialogPanel>(
                    this.gachaLineupDialogPanelPrefab,
                    this,
                    new LayoutOption() { UseCenterAnchor = true } );
                this._gachaLineupDialogPanel = panel;
                

                if( ScreenUtil.ScreenIsWiderAspectThan( 16, 9 ) )
                {
                    this._gachaLineupDialogPanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                }
            }
        }

        protected override void OnDialogHide()
        {
        }

        protected override void OnDialogShow(ShowParameterType param)
        {
            this._param = param;
        }

        public async Task Refresh()
        {
            this._gachaLineupDialogPanel.OnClickClose = this._param.OnClickClose;

            await this._gachaLineupDialogPanel.LoadLineupData(this._param.PaymentId);
        }

        protected override void OnDialogUndeploy()
        {
            this._gachaLineupDialogPanel = null;
            this._param = null;
        }
    }
}
