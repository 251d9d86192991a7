/*
 * Shows a dialog that asks the player to confirm choosing one unit as the pickup target of a draw.
 * Deploy builds the confirmation panel from the serialized prefab, and each show hands its
 * parameters to that panel's Refresh, which draws the unit and wires the buttons.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.ViewModel.Gacha;

namespace Gemini.Gacha
{/// <summary>
/// ピックアップユニット確認ダイアログ
/// </summary>
    public class ChoosePickupGachaConfirmationDialog :
        DialogComponentBase<ChoosePickupGachaConfirmationDialog.ShowParameterType>
    {
        /// <summary>
        /// 表示パラメータクラス
        /// </summary>
        public class ShowParameterType
        {
            /// <summary>
            /// The panel builds the icon and name from this id and sends it with GachaId to
            /// ChoosePickupUnit.
            /// </summary>
            public long UnitId { get; set; }
            public long GachaId { get; set; }
            /// <summary>
            /// Called by the panel right after it hides this dialog on OK, before the server
            /// request starts.
            /// </summary>
            public Action ChoosePickupGachaDialogPanelHideAction { get; set; }
            /// <summary>
            /// Receives the server's pickup result, and is called only when that request succeeds.
            /// </summary>
            public Action<CurrentGachaChoosePickupUnitEntity> CompleteAction { get; set; }
        }

        private ChoosePickupGachaConfirmationDialogPanel _choosePickupGachaConfirmationDialogPanel = null;
        [SerializeField] private ChoosePickupGachaConfirmationDialogPanel choosenPickupGachaConfirmationDialogPanelPrefab;

        protected override async Task OnDialogDeploy()
        {
            // The panel is deployed once and reused across shows until undeploy clears it.
            if (_choosePickupGachaConfirmationDialogPanel == null)
            {
                // The prefab is both the deploy source and the call target, with this dialog as
                // the deployer.
                _choosePickupGachaConfirmationDialogPanel =
                    await choosenPickupGachaConfirmationDialogPanelPrefab.Deploy<ChoosePickupGachaConfirmationDialogPanel>(
                        choosenPickupGachaConfirmationDialogPanelPrefab, this);
            }
        }

        protected override void OnDialogShow(ShowParameterType param)
        {
            // Before deploy has finished, showing does nothing.
            if (_choosePickupGachaConfirmationDialogPanel != null)
            {
                _choosePickupGachaConfirmationDialogPanel.Refresh(param);
            }
        }

        protected override void OnDialogHide()
        {
        }

        protected override void OnDialogUndeploy()
        {
            // Dropping the reference makes the next deploy create the panel again.
            _choosePickupGachaConfirmationDialogPanel = null;
        }
    }
}
