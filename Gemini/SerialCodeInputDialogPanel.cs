/*
 * Dialog panel for entering a serial code split over several input fields. Each field change
 * rebuilds the whole code and enables OK only when its length equals the sum of the fields'
 * character limits. Once the current field is full, focus moves to the next one. OK sends the
 * joined code to the server and shows a result dialog chosen by the returned status, while dimmer
 * and cancel call OnClose. Bind is run from OnDeploy with the panel's SceneModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.SerialCode;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Gemini
{
    public class SerialCodeInputDialogPanel : DeployableComponentBase
    {
        [SerializeField] private List<InputField> inputList = new List<InputField>();

        [SerializeField] private Button okButton;
        [SerializeField] private Button cancelButton;
        [SerializeField] private Button dialogDimmerButton;
        [SerializeField] private SerialCodeSuccessDialog serialCodeSuccessDialog;
        [SerializeField] private GameObject serialCodeFailDialog;

        /// <summary>
        /// Holds the status from the most recent Authenticate call.
        /// </summary>
        private SerialCodeResultStatus serialCodeResultStatus;
        public SerialCodeEntity SelectedSerialCodeEntity { get; set; }

        public Action OnClose { get; set; }


        public void Bind(SceneModel model)
        {
            for (var i = 0; i < inputList.Count; i++)
            {
                // Copies the loop variable so each subscription keeps its own field index.
                var index = i;
                inputList[index]
                    .OnValueChangedAsObservable()
                    .Subscribe(_ =>
                        {
                            var serialCode = string.Join("", inputList.Select(n => n.text));
                            var codeLength = 0;
                            foreach (var input in inputList)
                            {
                                // For example, four fields with a limit of 4 each need a
                                // 16-character code before OK is enabled.
                                codeLength += input.characterLimit;
                            }
                            
                            okButton.interactable = serialCode.Length == codeLength;

                            
                            // Focus moves on only when this field is full and is not the last one.
                            if (inputList[index].text.Length == inputList[index].characterLimit && index + 1 < inputList.Count)
                            {
                                inputList[index+1].ActivateInputField();
                                
                            }
                        }
                    )
                    .AddTo(gameObject);
            }

            // Exceptions from the server call or the result dialogs go to ExceptionHandler instead
            // of escaping the async handler.
            okButton.OnClick(async _ =>
                {
                    try
                    {
                        var serialCode = string.Join("", inputList.Select(i => i.text));
                        await Authenticate(model, serialCode);
                    }
                    catch (Exception exception)
                    {
                        SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(exception);
                    }
                }
            );

            dialogDimmerButton.OnClick(_ => { OnClose?.Invoke(); });

            cancelButton?.OnClick(_ => { OnClose?.Invoke(); });
        }

        public async Task Authenticate(SceneModel model, string inputKey)
        {
            var serialCodeResultEntity = await GeServerAgent.ServerProvider.Model.SerialCode.InputSerialCode(inputKey);
            // The raw result code is cast to the enum; values with no matching case reach the
            // default branch and are only logged.
            serialCodeResultStatus = (SerialCodeResultStatus) serialCodeResultEntity.result_status;


            switch (serialCodeResultStatus)
            {
                // Success shows the campaign name and reward items, then clears the inputs while
                // the panel stays open. The Empty status shows the failure dialog and also keeps
                // the panel open. TimeOut and UsedSerialCode pass OnClose as the message callback.
                case SerialCodeResultStatus.Input:
                    //入力成功
                    model.View.ShowMessageDialog("シリアルコード入力",
                        serialCodeSuccessDialog.gameObject, () => { },
                        (obj, close) =>
                        {
                            obj.GetComponent<SerialCodeSuccessDialog>()
                                .DialogInit(serialCodeResultEntity.campaign_name + "の",
                                    "特典を入手しました",
                                    serialCodeResultEntity.reward_items);
                        });

                    DeleteInputCode();
                    break;
                case SerialCodeResultStatus.Empty:
                    model.View.ShowMessageDialog("シリアルコード入力",
                        serialCodeFailDialog.gameObject, () => { },
                        (obj, close) => { });
                    break;
                case SerialCodeResultStatus.TimeOut:
                    model.View.ShowMessageDialog(Config.SerialCodeDialogConfig.InputFailureTitle,
                        Config.SerialCodeDialogConfig.InputImpossibleDescription, () => { OnClose?.Invoke(); });
                    break;

                case SerialCodeResultStatus.UsedSerialCode:
                    model.View.ShowMessageDialog(Config.SerialCodeDialogConfig.InputFailureTitle,
                        Config.SerialCodeDialogConfig.AlreadyUsedDescription, () => { OnClose?.Invoke(); });
                    break;

                default:
                    GeLogger.Error("予期せぬ入力です");
                    break;
            }
        }

        private void DeleteInputCode()
        {
            // Clears fields 0 through 3, so inputList needs at least four entries. Setting text
            // fires the value-changed subscription, which disables OK again.
            for (var i = 0; i <= 3; i++)
            {
                inputList[i].text = "";
            }
        }

        /// <summary>
        /// Bind runs on each deploy with the SceneModel from the base class, and OnUndeploy does
        /// nothing.
        /// </summary>
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Bind(SceneModel);
            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }
    }
}
