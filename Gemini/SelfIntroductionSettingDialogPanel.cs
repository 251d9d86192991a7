/*
 * Edits the self-introduction text. Deploy removes any WebGLInput component from the input field
 * and sets the title. Initialize fills the field with the current text, wires the buttons and a
 * live character counter, and focuses the field. OK corrects the text through
 * ReplaceAndCorrectText, refuses text over 50 characters, reports removed characters or replaced
 * banned words, passes changed text to the caller's callback and closes the dialog; cancel only
 * closes it.
 */
using System.Threading.Tasks;
using UnityEngine.UI;
using UnityEngine;
using UniRx.Triggers;
using UniRx;
using static Gemini.Util;
using System;
using System.Globalization;

namespace Gemini{
    public class SelfIntroductionSettingDialogPanel : DialogPanelBase<SelfIntroductionSettingDialog, SelfIntroductionSettingDialog.ShowParameterType> {

        [SerializeField] private InputField inputField;
        [SerializeField] private Text counterText;
        [SerializeField] private Button okButton;
        [SerializeField] private Button cancelButton;

        /// <summary>
        /// Holds the text the dialog opened with; OK compares the corrected text against it to
        /// decide whether to call back.
        /// </summary>
        private string curentCharacters;

        public override bool UseDialogFrame => true;

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption) {
            // WebGL用コンポーネントを削除
            var webGLInput = inputField.GetComponent<WebGLSupport.WebGLInput>();
            if (webGLInput != null)
            {
                Destroy(webGLInput);
            }
            Title = "自己紹介入力";
            return Task.CompletedTask;
        }

        public void Initialize(string currentText, Action<string> onReflectMainPanel)
        {
            curentCharacters = currentText;
            inputField.text = currentText;

            Bind(onReflectMainPanel);
        }

        private void Bind(Action<string> onReflectMainPanel) {

            okButton.OnClick(_ => {
                // Item1 is the corrected text and Item2 says what was changed; every check below
                // uses the corrected text, not the raw field contents.
                var textResult = inputField.ReplaceAndCorrectText(inputField.text);
                var text = textResult.Item1;
                var textCorrectState = textResult.Item2;

                var message = string.Empty;

                // text.Length counts UTF-16 code units, while the counter counts text elements.
                // Overlong text shows the error and returns with the dialog still open and no
                // callback.
                if (50 < text.Length)
                {
                    message = "文字数がオーバーしているため、自己紹介文を登録できません。";

                    SceneModel.View.ShowMessageDialog("確認", message);

                    //処理終了
                    return;
                }
                else if (textCorrectState == InputFieldExtentions.TextCorrectState.RemoveUnacceptableCharacterAndReplaceNgWord)
                {
                    message = "使用禁止の単語が含まれていたため、\n「*」に置き換えました。\n\n使用できない文字が含まれていたため、\n対象の文字を省きました。";
                }
                else if (textCorrectState == InputFieldExtentions.TextCorrectState.RemoveUnacceptableCharacter)
                {
                    message = "使用できない文字が含まれていたため、\n対象の文字を省きました。";
                }
                else if (textCorrectState == InputFieldExtentions.TextCorrectState.ReplaceNgWord)
                {
                    message = "使用禁止の単語が含まれていたため、\n「*」に置き換えました。";
                }

                //文字が変わっていたら反映メソッドを呼ぶ
                if (text != curentCharacters)
                {
                    // Runs only when correction or editing changed the text; for example,
                    // unchanged text closes the dialog without a callback.
                    onReflectMainPanel?.Invoke(text);
                }

                // An empty message means the text needed no correction, so no notice is shown;
                // otherwise the notice appears after the callback has already run.
                if (message != string.Empty)
                {
                    SceneModel.View.ShowMessageDialog("確認", message);
                }
                _parentDialog.Hide();
            }, 0.5f);
            cancelButton.OnClick(_ => {
                _parentDialog.Hide();
            }, 0.5f);
            
            inputField.OnValueChangedAsObservable().Subscribe(selfIntroduction => {
                UpdateLength(selfIntroduction);
            });

            gameObject.SetActive(true);
            
            // 自己紹介入力にフォーカスを当てる
            Observable.NextFrame().Subscribe(_ => {
                // Activation waits one frame after the panel is activated, and moving the caret to
                // the end waits one more; AddTo ties both subscriptions to this component's
                // lifetime.
                inputField.ActivateInputField();
                Observable.NextFrame().Subscribe(_unit => {
                    inputField.MoveTextEnd(false);
                }).AddTo(this);
            }).AddTo(this);
           
        }

        private void UpdateLength(string text)
        {
            // StringInfo counts text elements, so a combined character sequence counts as one; for
            // example, 51 elements shows "<color=red>51</color>/50".
            var length = new StringInfo(text).LengthInTextElements;
            var counterStr = length > 50
                ? $"<color=red>{length}</color>/{50}"
                : $"{length}/{50}";

            counterText.text = counterStr;
        }

        protected override void OnPanelUndeploy() {
        }
    }
    
}
