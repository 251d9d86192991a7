/*
 * Panel for the scenario yes/no dialog. It shows a title and description, forwards cancel and yes
 * clicks to handlers set by the dialog, and offers a checkbox that switches between the scenario's
 * own texts and fixed default texts. The public TitleText and DescriptionText setters remember the
 * last non-empty values so SwitchSummary can bring them back. The checkbox's value stream is
 * subscribed in Bind during deploy, and each change also reports the new state through
 * OnShowSummaryParam.
 */
using System;
using System.Threading.Tasks;
using Gemini.Config;
using GeServerAgent.Model.Service;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Scenario
{
    public class ScenarioYesNoDialogPanel : DialogPanelBase<ScenarioYesNoDialog, ScenarioYesNoDialog.ShowParameterType>
    {
        [SerializeField] private Text titleText;
        [SerializeField] private Text descriptionText;
        [SerializeField] private Button cancelButton;
        [SerializeField] private Button yesButton;
        [SerializeField] private GameObject descriptionTextFrame;
        [SerializeField] private Text yesButtonText;

        [SerializeField] private Toggle toggleSummaryChangeBox;

        /// <summary>
        /// These hold the last non-empty texts from the dialog. A null or empty input keeps the
        /// previous value and leaves the label unchanged.
        /// </summary>
        private string _title = "";
        private string _description = "";

        public Action OnClickCancel { get; set; }
        public Action OnClickYes { get; set; }
        public Action<bool> OnShowSummaryParam { get; set; }

        /// <summary>
        /// シナリオタイトル
        /// </summary>
        public string TitleText
        {
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _title = value;
                    titleText.text = value;
                }
            }
        }

        /// <summary>
        /// シナリオの説明
        /// </summary>
        public string DescriptionText
        {
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _description = value;
                    descriptionText.text = value;
                }
            }
        }

        /// <summary>
        /// サマリー表示のテキスト
        /// </summary>
        private string LocalTitleText
        {
            // Writes the label only and leaves _title intact, so a later switch back can restore
            // it.
            set => titleText.text = value;
        }

        /// <summary>
        /// サマリー表示のテキスト
        /// </summary>
        private string LocalDescriptionText
        {
            set => descriptionText.text = value;
        }

        /// <summary>
        /// サマリー表示の出しわけ
        /// </summary>
        /// <param name="show"></param>
        private void SwitchSummary(bool show)
        {
            // レイアウトセッティング
            if (show)
            {
                LocalTitleText = _title;
                LocalDescriptionText = _description;
            } else
            {
                // デフォルトテキストを設定する
                LocalTitleText = "確認";
                LocalDescriptionText = ScenarioConfig.SummaryDefaultDescription;
            }

            // Reported on both branches, including the forced false that ShowSummaryCheckBox sends
            // when the box is hidden.
            OnShowSummaryParam?.Invoke(show);
        }

        public void ShowDescriptionTextFrame(bool show)
        {
            // The yes button's label depends on whether the description frame is visible, with one
            // fixed label for each case.
            yesButtonText.text = show ? "スキップ" : "OK";
            if (descriptionTextFrame?.activeSelf != show)
            {
                descriptionTextFrame.SetActive(show);
            }
        }

        public void ShowSummaryCheckBox(bool show)
        {
            if (toggleSummaryChangeBox.gameObject.activeSelf != show)
            {
                toggleSummaryChangeBox.gameObject.SetActive(show);
            }
            
            if (show)
            {
                var playerOption = OptionService.Instance.OptionData;
                if (playerOption != null)
                {
                    // Setting isOn fires the value stream only when the value actually changes. If
                    // it already matches the saved option, SwitchSummary does not run and the
                    // texts stay as the dialog set them.
                    toggleSummaryChangeBox.isOn = playerOption.IsVisibleSummary;
                }
            }
            else
            {
                // NOTE: 非表示になったときはデフォルトで表示する
                SwitchSummary(false);
            }
        }

        public bool IsVisibleSummary { get; set; }

        public override bool UseDialogFrame => false;

        private void Bind()
        {
            // Each handler is read at click time, so the dialog can replace handlers on every show
            // without rebinding.
            cancelButton.OnClick(_ =>
            {
                OnClickCancel?.Invoke();
            });

            yesButton.OnClick(_ =>
            {
                OnClickYes?.Invoke();
            });

            // The subscription is tied to both this component and the base class's Disposables, so
            // it ends when either of them is disposed.
            toggleSummaryChangeBox
                .OnValueChangedAsObservable()
                .Subscribe(b =>
                {
                    SwitchSummary(b);
                })
                .AddTo(this)
                .AddTo(Disposables);
        }

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Bind runs on every panel deploy.
            Bind();
            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
            // Dropping the click handlers keeps a click after undeploy from reaching the dialog's
            // callbacks.
            OnClickCancel = null;
            OnClickYes = null;
        }
    }
}
