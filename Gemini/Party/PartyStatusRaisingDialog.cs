/*
 * Runs the status-raising dialog as a small state machine over DialogEnum. SwitchDialog deploys
 * panels lazily and sets which panels, buttons and dimmers are visible for the requested state.
 * Opening goes to Select and loads the target unit. The raise button moves to Confirm and hands
 * the selected materials to the confirm panel. Results arrive through PartyPageModel's
 * StatusRaisingPanel stream, which shows a result dialog and, when it closes, returns to Select
 * with the raised unit. The model's OnSwitchDialog stream can also change the state from outside,
 * and the parameter's OnClose runs when the dialog hides.
 */
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider;
using GeServerAgent.Utility;
using Gemini.Config;
using Gemini.Resource.Cache;
using System;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using static Gemini.Party.PartyStatusRaisingDialog;

namespace Gemini.Party
{
    public class PartyStatusRaisingDialog : DialogComponentBase<PartyStatusRaisingDialog.ShowParameter>
    {
        /// <summary>
        /// Holds the unit to work on and an optional callback that OnDialogHide invokes.
        /// </summary>
        public class ShowParameter
        {
            public Action OnClose { get; }
            public UnitEntity Target { get;}
            public ShowParameter(UnitEntity target, Action onClose = null)
            {
                Target = target;
                OnClose = onClose; 
            }
        }

        CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Select shows the material and unit panels, Confirm shows the confirm panel, and Result
        /// is used while the result dialog is up. Hide deploys nothing and hides all three panels.
        /// </summary>
        public enum DialogEnum
        {
            Select,
            Confirm,
            Result,
            Hide,
        }

        [SerializeField]
        PartyStatusRaisingDialogPanel dialogPanelPrefab = default;
        PartyStatusRaisingDialogPanel _dialogPanel = default;

        [SerializeField]
        PartyStatusRaisingDialogUnitPanel unitPanelPrefab = default;
        PartyStatusRaisingDialogUnitPanel _unitPanel = default;

        [SerializeField]
        PartyStatusRaisingDialogConfirmPanel unitConfirmPanelPrefab = default;
        PartyStatusRaisingDialogConfirmPanel _unitConfirmPanel = default;

        [SerializeField]
        Button statusRaisingButton = default;
        [SerializeField]
        Button closeButton = default;
        [SerializeField]
        DimmerButton dimmer = default;

        ShowParameter Parameter;

        /// <summary>
        /// As an async void method it cannot be awaited by the caller. NonAnimationBlock stays
        /// raised until the panels are deployed and the unit is loaded. SwitchDialog(Select) must
        /// finish first because that is where _dialogPanel is created.
        /// </summary>
        protected override async void OnDialogShow(ShowParameter parameter)
        {
            SceneModel.View.NonAnimationBlock = true;
            Parameter = parameter;
            // 開く段階でパネルと配置するユニットを切り替える
            await SwitchDialog(DialogEnum.Select);
            _dialogPanel.LoadUnitPanel(parameter.Target);
            SceneModel.View.NonAnimationBlock = false;
        }

        protected override void OnDialogUndeploy()
        {
        }

        protected override async Task OnDialogDeploy()
        {
            SceneModel.View.NonAnimationBlock = true;
            var partyModel = this.SceneModel.FindModel<PartyPageModel>();
            this.statusRaisingButton.OnClick(async _ =>
            {
                SceneModel.View.NonAnimationBlock = true;
                await ShowConfirm();
                SceneModel.View.NonAnimationBlock = false;
            });

            this.closeButton.OnClick(async _ =>
            {
                SceneModel.View.NonAnimationBlock = true;
                await SwitchDialog(DialogEnum.Hide);
                SceneModel.View.NonAnimationBlock = false;
            });

            // Clears the model's isPanel flag when the dialog is closed.
            OnCloseButtonClick = () => {
                partyModel.StatusRaisingPanel.isPanel.Value = false;
                //下がったタイミングでフラグ変更
            };
            // Asks the model, rather than SwitchDialog, to return to Select when the dimmer is
            // clicked.
            dimmer.OnClickDone = () =>
            {
                SceneModel.View.NonAnimationBlock = true;
                partyModel.StatusRaisingPanel.SwitchDialog(DialogEnum.Select);
                disposables.Dispose();
                SceneModel.View.NonAnimationBlock = false;
            };

            // Each result deploys a result dialog and brackets its Show with
            // RegisterExceptionEvent(true) and RegisterExceptionEvent(false). The dialog is then
            // refreshed and the state switched to Result, so this dialog's own dimmer covers the
            // panels.
            partyModel.StatusRaisingPanel.OnShowUnitResultDialog.Subscribe(async (GeServerAgent.Model.Service.ApiTask.StatusRaising.StatusRaisingResult result) =>
            {
                SceneModel.View.NonAnimationBlock = true;
                var dialog = await PartyPagePrefabCache.Instance.DeployUnitStatusRaisingResultDialog(this);

                partyModel.RegisterExceptionEvent(true);
                // The close callback applies InvokeStatusRaising to the raised unit's key and
                // returns to Select. It then replaces Parameter with result.after while keeping
                // OnClose, so later reloads and the hide callback use the raised unit. Errors go
                // to ExceptionHandler.
                dialog.Show(new UnitStatusRaisingResultDialog.ShowParameter(result, async () =>
                {
                    try
                    {
                        partyModel.StatusRaisingPanel.InvokeStatusRaising(result.after.GetPrimaryKey());

                        await SwitchDialog(DialogEnum.Select);
                        Parameter = new PartyStatusRaisingDialog.ShowParameter(result.after, Parameter?.OnClose);
                        _dialogPanel.LoadUnitPanel(Parameter.Target);
                    }
                    catch (Exception e)
                    {
                        ExceptionHandler.Instance.Handle(e);
                    }
                }));
                partyModel.RegisterExceptionEvent(false);
                await dialog.Refresh();
                await SwitchDialog(DialogEnum.Result);
                partyModel.IsTransitionInFrame(true);
                SceneModel.View.NonAnimationBlock = false;
            }).AddTo(this);

            // Forwards state changes requested through the model. Like the result stream, AddTo
            // ties the subscription to this component's lifetime.
            partyModel.StatusRaisingPanel.OnSwitchDialog.Subscribe(async (DialogEnum dialog) =>
            {
                SceneModel.View.NonAnimationBlock = true;

                await SwitchDialog(dialog);
                SceneModel.View.NonAnimationBlock = false;
            }).AddTo(this);

            // On screens wider than the default, both buttons are scaled and the raise button is
            // moved to a fixed position.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                closeButton.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                statusRaisingButton.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                statusRaisingButton.transform.localPosition = new Vector3(1030, -575, 0);
            }
            SceneModel.View.NonAnimationBlock = false;
        }

        /// <summary>
        /// 確認ダイアログを表示
        /// </summary>
        protected async Task ShowConfirm()
        {
            try
            {
                // Switching to Confirm first tears down any old confirm panel and deploys a fresh
                // one. The selected items' left display objects and material ids are then read
                // from the select panel, which still exists but is hidden.
                await SwitchDialog(DialogEnum.Confirm);
                var itemList = _dialogPanel.SelectedItemList.Select(item => item.LeftDisplayGameObject).ToList();
                var ids = _dialogPanel.GetSelectedMaterialIdList().ToList();
                var partyModel = this.SceneModel.FindModel<PartyPageModel>();
                await _unitConfirmPanel.Show(itemList, _dialogPanel.BaseEntity, ids); 
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.Handle(e);
            }
        }

        /// <summary>
        /// Every call first tears down the confirm panel, so Confirm always gets a new one and
        /// every other state removes it. The unit panel is deployed only in the same branch as the
        /// first material panel. In the raise-button test, &amp;&amp; short-circuits, so
        /// _dialogPanel is read only for Select. For Confirm and Result the base Dimmer is hidden
        /// and this dialog's dimmer is shown; Select and Hide do the reverse.
        /// </summary>
        private async Task SwitchDialog(DialogEnum dialog)
        {
            OnUndeployConfirmPanel();
            switch (dialog)
            {
                case DialogEnum.Select:
                    if (_dialogPanel == null)
                    {
                        _dialogPanel = await this.dialogPanelPrefab.Deploy<PartyStatusRaisingDialogPanel>(dialogPanelPrefab, this, new ListLayoutOption() { MarginLeft = 141, MarginTop = 10, Height = 520, Width = 843, UseCenterAnchor = true });
                        // 素材が選択された場合、選択ボタン表示
                        _dialogPanel.OnSelectedItemListChange.ObserveCountChanged().Subscribe(count =>
                        {
                            statusRaisingButton.gameObject.SetActive(count > 0);
                        }).AddTo(_dialogPanel);
                        if (_unitPanel == null)
                        {
                            _unitPanel = await this.unitPanelPrefab.Deploy<PartyStatusRaisingDialogUnitPanel>(unitPanelPrefab, this, new ListLayoutOption() { MarginLeft = 981, MarginTop = 10, Width = 288, Height = 520, UseCenterAnchor = true });
                        }
                    }
                    break;
                case DialogEnum.Confirm:

                    await OnDeployUnitConfirmPanel();
                    break;
            }
            if(statusRaisingButton!=null)
                statusRaisingButton.gameObject.SetActive(dialog == DialogEnum.Select && _dialogPanel.SelectedItemList.Count > 0);

            if (_dialogPanel != null)
                this._dialogPanel.gameObject.SetActive(dialog == DialogEnum.Select);
            
            if (_unitPanel != null)
                this._unitPanel.gameObject.SetActive(dialog == DialogEnum.Select);

            var overDimmer = dialog == DialogEnum.Confirm || dialog == DialogEnum.Result;
            Dimmer.gameObject.SetActive(!overDimmer);
            dimmer.gameObject.SetActive(overDimmer);
        }

        /// <summary>
        /// 確認画面表示
        /// </summary>
        private async Task OnDeployUnitConfirmPanel()
        {
            if (_unitConfirmPanel == null)
            {
                _unitConfirmPanel = await unitConfirmPanelPrefab.Deploy<PartyStatusRaisingDialogConfirmPanel>(unitConfirmPanelPrefab, this, new LayoutOption { MarginLeft = -287, Width = 575, Height = 680, UseCenterAnchor = true });
            }
        }

        /// <summary>
        /// 確認画面を解除する。
        /// </summary>
        private void OnUndeployConfirmPanel()
        {
            // Nulling the field makes the next OnDeployUnitConfirmPanel deploy a new panel.
            if (_unitConfirmPanel != null)
            {
                _unitConfirmPanel.Undeploy();
                _unitConfirmPanel = null;
            }
        }

        /// <summary>
        /// Runs the close callback from the latest Parameter, which the result path may have
        /// replaced.
        /// </summary>
        protected override void OnDialogHide()
        {
            Parameter.OnClose?.Invoke();
        }
    }
}
