/*
 * Dialog panel that asks the player to confirm a pickup unit choice. Refresh stores the
 * parameters, builds an icon and a name from an entity created for the unit id, and binds the
 * buttons. On OK the dialog closes first, then the server choice request runs, and the returned
 * entity goes to the caller's completion action.
 */
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using System;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using static Gemini.Gacha.ChoosePickupGachaConfirmationDialog.ShowParameterType;
using GeServerAgent.Model.Entity.ViewModel.Gacha;

namespace Gemini.Gacha
{
    internal class ChoosePickupGachaConfirmationDialogPanel : DialogPanelBase<ChoosePickupGachaConfirmationDialog, ChoosePickupGachaConfirmationDialog.ShowParameterType>
    {
        private static readonly string descriptionFormat = "{0}をピックアップ対象に選びますか？";

        private ChoosePickupGachaConfirmationDialog.ShowParameterType _param = null;

        [SerializeField] private Text unitNameText;
        [SerializeField] private Button cancelButton;
        [SerializeField] private Button okButton;
        [SerializeField] private GameObject iconArea;

        public override bool UseDialogFrame => true;

        /// <summary>
        /// Copied from the parameters on Refresh and invoked right after the dialog hides on OK.
        /// </summary>
        private Action choosePickupGachaDialogPanelHideAction { get; set; }

        public void Refresh(ChoosePickupGachaConfirmationDialog.ShowParameterType param)
        {
            _param = param;
            this.Title = "ピックアップユニット確認";
            choosePickupGachaDialogPanelHideAction = param.ChoosePickupGachaDialogPanelHideAction;

            ///////////////////////////////////////////////
            //ユニット
            {
                // Creates a unit entity from the id alone, which is enough to build the icon and
                // read the name.
                var unitEntity = UnitService.Instance.CreateEmptyUnitEntity(_param.UnitId, 0);

                var icon = UnitIcon.GetInstance(unitEntity);
                // Passing false keeps the icon's local layout relative to the icon area rather
                // than its world position.
                icon.transform.SetParent(iconArea.transform, false);
                iconArea.SetActive(true);
                unitNameText.text = unitEntity.GetName();

                Bind(unitEntity.UnitId);
            }
        }

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            return Task.CompletedTask;
        }
        private void Bind(long unitId)
        {
            cancelButton.OnCancel(_ => { _parentDialog.Hide(); });
            okButton.OnClick(async (Button _) =>
            {
                // Both hide steps run before the request is awaited, so the dialogs are gone while
                // it is pending and stay gone even if it fails.
                _parentDialog.Hide();
                choosePickupGachaDialogPanelHideAction?.Invoke();

                try
                {
                    CurrentGachaChoosePickupUnitEntity currentGachaChoosePickupUnitEntity = await GachaService.Instance.ChoosePickupUnit(_param.GachaId, _param.UnitId);
                    _param.CompleteAction?.Invoke(currentGachaChoosePickupUnitEntity);
                }
                catch (Exception e)
                {
                    // A failed request skips CompleteAction, and the error is handed to the shared
                    // exception handler instead of escaping the click handler.
                    SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                }
            });
        }

        protected override void OnPanelUndeploy()
        {
        }
    }
}
