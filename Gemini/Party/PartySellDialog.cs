/*
 * Dialog for picking which units to sell on the party page. Each deploy creates a new panel with a
 * fixed 600 by 680 layout. It forwards the panel's confirmation, with the chosen player unit ids
 * and the sale price, to this dialog's OnConfirmOk. Show scales the panel for wide screens and
 * refreshes it with the mode and selected keys, and hide clears it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity;

namespace Gemini.Party
{
    public class PartySellDialog : PageDialogComponentBase<PartyPageModel, PartySellDialog.ShowParameter>
    {
        public class ShowParameter
        {
            public SellMode mode;
            
            public List<long> selectedUnitKeys;
        }
        
        [UnityEngine.SerializeField]
        PartySellDialogPanel partySellDialogPanelPrefab;

        PartySellDialogPanel _partySellDialogPanel;

        /// <summary>
        /// Must be assigned by the owner before the player confirms, because the forwarding lambda
        /// calls it without a null check.
        /// </summary>
        public System.Action<List<long>, long> OnConfirmOk;

        protected override void OnDialogShow(ShowParameter parameter)
        {
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                _partySellDialogPanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }
            
            _partySellDialogPanel?.Refresh(parameter);
        }

        protected override void OnDialogHide()
        {
            this._partySellDialogPanel?.Clear();
        }

        protected override async Task OnDialogDeploy()
        {
            var panel = await partySellDialogPanelPrefab.Deploy(
                partySellDialogPanelPrefab, 
                this,
                new Gemini.LayoutOption()
                {
                    Width = 600,
                    Height = 680,
                    MarginLeft = -300
                },
                null);

            this._partySellDialogPanel = panel;

            // The lambda reads this.OnConfirmOk at call time, so assigning the dialog's callback
            // after deploy still takes effect.
            _partySellDialogPanel.OnConfirmOk = (playerUnitIdList, sellPrice) =>
            {
                this.OnConfirmOk(playerUnitIdList, sellPrice);
            };
        }

        protected override void OnDialogUndeploy()
        {
        }
    }
}
