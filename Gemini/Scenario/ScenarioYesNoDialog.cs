/*
 * Confirmation dialog for a scenario. It deploys one ScenarioYesNoDialogPanel on first deploy and
 * copies each show request's texts, handlers and flags into it. It also listens for changes to the
 * summary checkbox. If the checkbox changed while the dialog was up, undeploy writes its last
 * value into the player's option data and saves it asynchronously, passing failures to the shared
 * exception handler.
 */
using System;
using System.Threading.Tasks;
using Gemini.Config;
using GeServerAgent.Model.Entity.ViewModel.Option;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Scenario
{
    public class ScenarioYesNoDialog : DialogComponentBase<ScenarioYesNoDialog.ShowParameterType>
    {
        public class ShowParameterType
        {
            // シナリオタイトル
            public string TitleText { get; set; }

            // シナリオの説明
            public string DescriptionText { get; set; }

            // キャンセル時処理
            public Action OnClickCancel { get; set; }

            // Yes時処理
            public Action OnClickYes { get; set; }

            // サマリー表示項目の表示制御フラグ
            public bool ShowSummaryCheckBox { get; set; }

            // DescriptionText表示切り替え
            public bool IsVisibleDescriptionFrame { get; set; } = true;

            // チェックボックス変更のイベント
            public Action<bool> OnShowSummaryParam { get; set; }
        }

        [SerializeField] private ScenarioYesNoDialogPanel scenarioYesNoDialogPanelPrefab;

        /// <summary>
        /// Created once by OnDialogDeploy and set to null on undeploy, so the next deploy builds a
        /// new panel.
        /// </summary>
        private ScenarioYesNoDialogPanel _scenarioYesNoDialogPanel = null;
        private bool _showSummaryParam = false;
        /// <summary>
        /// Set by the panel's checkbox callback and reset on each show; undeploy saves options only
        /// when it is true.
        /// </summary>
        private bool _isChanged = false;

        /// <summary>
        /// インスタンス子要素の作成
        /// </summary>
        protected override async Task OnDialogDeploy()
        {
            // The null check keeps a repeat deploy from creating a second panel while one is still
            // held.
            if (_scenarioYesNoDialogPanel == null)
            {
                _scenarioYesNoDialogPanel = await scenarioYesNoDialogPanelPrefab.Deploy(
                    scenarioYesNoDialogPanelPrefab, this);
            }
        }

        /// <summary>
        /// ダイアログ非表示
        /// </summary>
        protected override void OnDialogHide()
        {
        }

        /// <summary>
        /// パネルの表示
        /// </summary>
        protected override void OnDialogShow(ShowParameterType param)
        {
            _isChanged = false;
            // If no panel is deployed, the request is ignored apart from resetting the change
            // flag.
            if (_scenarioYesNoDialogPanel != null)
            {
                _scenarioYesNoDialogPanel.TitleText = param.TitleText;
                _scenarioYesNoDialogPanel.DescriptionText = param.DescriptionText;
                _scenarioYesNoDialogPanel.OnClickCancel = param.OnClickCancel;
                _scenarioYesNoDialogPanel.OnClickYes = param.OnClickYes;
                _scenarioYesNoDialogPanel.ShowDescriptionTextFrame(param.IsVisibleDescriptionFrame);
                _scenarioYesNoDialogPanel.ShowSummaryCheckBox(param.ShowSummaryCheckBox);
                _scenarioYesNoDialogPanel.OnShowSummaryParam = param.OnShowSummaryParam;
                _scenarioYesNoDialogPanel.OnShowSummaryParam = (show) =>
                {
                    _isChanged = true;
                    _showSummaryParam = show;
                };
            }
        }

        /// <summary>
        /// async void returns to the caller at the first await, so nothing can wait for the save;
        /// exceptions from Save are caught below instead.
        /// </summary>
        protected override async void OnDialogUndeploy()
        {
            // Cleared before the early return, so the panel reference is released whether or not
            // anything is saved.
            _scenarioYesNoDialogPanel = null;
            if (!_isChanged)
            {
                return;
            }
            var playerOption = OptionService.Instance.OptionData;
            var isVisibleSummary = _showSummaryParam;
            if (playerOption != null)
            {
                // Only the summary flag is changed before the whole option data is stored back and
                // saved.
                playerOption.IsVisibleSummary = isVisibleSummary;
                OptionService.Instance.OptionData = playerOption;
                try
                {
                    await OptionService.Instance.Save();
                }
                catch (Exception e)
                {
                    ExceptionHandler.Instance.Handle(e);
                }
            }
        }
    }
}
