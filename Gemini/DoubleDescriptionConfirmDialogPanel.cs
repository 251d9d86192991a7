/*
 * Shows a confirmation dialog with a title, two description texts and an execute button that is
 * either a sell or an enhance button, chosen by the show parameter. OnPanelDeploy runs at deploy
 * time: it sets a default title and wires the cancel button to hide the parent dialog. Refresh
 * later replaces the title and texts and keeps the parameter, so that OnExecuteButton can hide the
 * dialog and then call the parameter's OnOk callback. If Refresh has not yet run, the execute
 * button only hides the dialog.
 */
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class DoubleDescriptionConfirmDialogPanel : DialogPanelBase<DoubleDescriptionConfirmDialog,DoubleDescriptionConfirmDialog.ShowParameter>
    {
        #region Variables
        
        [SerializeField] Button executeSellButton;      //売却実行ボタン
        [SerializeField] Button executeEnhanceButton;   //強化実行ボタン
        [SerializeField] Button cancelButton;           //キャンセルボタン
        
        [SerializeField] Text firstDescription;         //最初のテキスト
        [SerializeField] Text SecondDescription;        //次のテキスト
        
        /// <summary>
        /// Holds the parameter from the most recent Refresh call; it is null before the first call,
        /// and OnExecuteButton's null checks cover that case.
        /// </summary>
        DoubleDescriptionConfirmDialog.ShowParameter _parameter;
        
        #endregion
        

        public override bool UseDialogFrame => true;  

        /// <summary>
        /// 表示の更新
        /// </summary>
        /// <param name="parameter"></param>
        public void Refresh(DoubleDescriptionConfirmDialog.ShowParameter parameter)
        {
            _parameter = parameter;
            Title = parameter.titleText;
            
            firstDescription.text = parameter.firstDescription;
            SecondDescription.text = parameter.secondDescription;
            
            // Only the button that matches the type is activated; any other type activates neither
            // button.
            switch (parameter.executeButtonType)
            {
                case DoubleDescriptionConfirmDialog.ShowParameter.ExecuteButtonType.Enhance:
                    executeEnhanceButton.gameObject.SetActive(true);
                    break;
                case DoubleDescriptionConfirmDialog.ShowParameter.ExecuteButtonType.Sell:
                    executeSellButton.gameObject.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// 実行ボタンの時呼ばれます
        /// </summary>
        public void OnExecuteButton()
        {
            // The dialog is hidden before the callback runs, so OnOk is called after the dialog
            // has been asked to close.
            _parentDialog.Hide();
            _parameter?.OnOk?.Invoke();
        }
 
        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="deployer"></param>
        /// <param name="layoutOption"></param>
        /// <returns></returns>
        protected override Task OnPanelDeploy(IDeployerComponent deployer,LayoutOption layoutOption)
        {
            // Default title, which Refresh overwrites with the parameter's title text.
            Title = "注意";
            // Cancel only hides the dialog and calls no callback from the parameter.
            cancelButton.OnClick(_ =>
            {
                _parentDialog.Hide();
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// 初期化解除
        /// </summary>
        protected override void OnPanelUndeploy()
        {}
    }
}
