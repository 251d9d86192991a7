/*
 * Scenario command that, on start, sets the synopsis dialog shown by the skip button and advances
 * at once. SetSummary hands model.OnShowSkipDialog the title and text; pressing yes reloads
 * commands from this command to yesLabel through commandLoader and makes the result the current
 * command.
 */
using Gemini.ScenarioEditor;
using UnityEngine;

namespace Gemini.Scenario
{
    /// <summary>
    /// あらすじ設定を行うコマンド
    /// </summary>
    [ScenarioCommand(Category = "Other", DisplayName = "Summary Setting", SimpleDescription = "シナリオスキップボタン押下時のあらすじ設定")]
    public class ScSummary : ScenarioCommand
    {
        /// <summary>ダイアログに表示するあらすじ。</summary>
        [SerializeField, Tooltip("あらすじ"), Multiline]
        private string storyText;
        /// <summary>戻り値が無いダイアログのYesボタンの遷移先ラベル。</summary>
        private string yesLabel;
        /// <summary>戻り値が無いダイアログのNoボタンの遷移先ラベル。</summary>
        private string noLabel;
        /// <summary>タイトル。</summary>
        [SerializeField, Tooltip("タイトル"), Multiline]
        private string title = "あらすじ";

        public ScSummary() { }
        public ScSummary(string inStory, string inYesLabel, string inNoLabel, string title = "あらすじ")
        {
            storyText = inStory;
            yesLabel = inYesLabel;
            noLabel = inNoLabel;
            this.title = title;
        }

        public override void InitializeConstructor()
        {
            // A null synopsis becomes empty so the Replace call in SetSummary has a string to work
            // on.
            if (string.IsNullOrEmpty(storyText)) storyText = "";
            base.InitializeConstructor();
        }

        /// <summary>
        /// 最初に呼ばれる処理。<br /> 
        /// </summary>
        /// <param name="model">シナリオシステムのモデル。</param>
        public override void OnStart(ScenarioMainModel model)
        {
            SetSummary(model);
            ToNextState();
        }

        /// <summary>
        /// あらすじ設定を行う処理
        /// </summary>
        /// <param name="model">シナリオシステムのモデル。</param>
        public void SetSummary(ScenarioMainModel model)
        {
            // Turns literal backslash-n sequences into real line breaks; the field itself is
            // rewritten, so later calls see the converted text.
            storyText = storyText.Replace("\\n", "\n");
            model.OnShowSkipDialog(new ScenarioYesNoDialog.ShowParameterType()
            {
                TitleText = title,
                DescriptionText = storyText,
                OnClickYes = () =>
                {
                    // A null reload result is replaced by ScEmpty so model.Command is never set to
                    // null before model.Click() is called.
                    commandLoader.Reload(this, yesLabel, (command) =>
                    {
                        model.Command = command ?? new ScEmpty();
                        model.Click();
                    });
                },
                OnClickCancel = () =>
                {
                },
                IsVisibleDescriptionFrame = true,
                ShowSummaryCheckBox = (string.IsNullOrEmpty(title) == false && string.IsNullOrEmpty(storyText) == false),
            });
        }
    }
}
