/*
 * Hosts the gacha result panel as a dialog and carries the draw result, close and draw-again
 * callbacks, confirmation parameters, page model and draw count to it. Deploy creates the panel
 * once and makes the dimmer fully transparent; each show passes its parameters straight to the
 * panel's Refresh.
 */
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using UnityEngine;

namespace Gemini.Gacha
{
    public class GachaResultDialog : DialogComponentBase<GachaResultDialog.ShowParameterType>
    {
        public class ShowParameterType
        {
            public System.Action OnClose { get; set; }
            public System.Action OnOnceAgain { get; set; }
            public GachaDrawResultEntity DrawResult { get; set; }
            public bool IsOnceAgain { get; set; } = true;
            public GachaConfirmationDialog.ShowParameterType ConfirmDialogParam { get; set; }
            public GachaPageModel GachaPageModel { get; set; }
            public int DrawCount { get; set; }
        }

        [SerializeField]
        GachaResultDialogPanel gachaResultDialogPanelPrefab;

        private GachaResultDialogPanel _gachaResultDialogPanel;

        protected override async Task OnDialogDeploy()
        {
            if( this._gachaResultDialogPanel == null )
            {
                this._gachaResultDialogPanel = await gachaResultDialogPanelPrefab.Deploy<GachaResultDialogPanel>(
                    this.gachaResultDialogPanelPrefab,
                    this,
                    new LayoutOption()
                    {
                    } );
            }

            // Alpha 0 keeps the dimmer behind the result panel invisible; the null check skips
            // this when the dimmer has no image.
            if( null != this.Dimmer.Image )
            {
                this.Dimmer.Image.SetAlpha( 0.0f );
            }
        }

        protected override void OnDialogHide()
        {
        }

        protected override void OnDialogShow(ShowParameterType param)
        {
            // A show before the panel exists passes nothing on, so the parameters of that show are
            // dropped.
            if( this._gachaResultDialogPanel != null )
            {
                this._gachaResultDialogPanel.Refresh( param );
            }
        }

        protected override void OnDialogUndeploy()
        {
            this._gachaResultDialogPanel = null;
        }
    }
}
