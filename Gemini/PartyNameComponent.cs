/*
 * Lets the player rename a party through an input field. Show picks a party number and loads its
 * stored name. When editing ends, the text is trimmed, stripped of unacceptable characters,
 * checked for a length of 1 to 8 and, if it differs from the stored name, sent to PartyService.
 * The field is disabled while a change is in progress and re-enabled on every path. Afterwards the
 * stored name is reloaded, so the field shows what the service holds.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Service;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class PartyNameComponent : DeployableComponentBase
    {
        [SerializeField] InputField inputField;

        private int currentPartyNumber;
        private const int MaxPartyNameLength = 8;
        /// <summary>
        /// Both properties ask PartyService each time they are read, so they follow the party's
        /// current state.
        /// </summary>
        private string CurrentPartyName => PartyService.Instance.GetParty(currentPartyNumber)?.Name;
        private bool IsValidPartyNumber => PartyService.Instance.GetParty(currentPartyNumber) != null;

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Edits made while the number has no party are ignored. An exception first re-enables
            // the field and is then passed to ExceptionHandler. AddTo ties the subscription to the
            // input field's lifetime.
            inputField.OnEndEditAsObservable().Subscribe(async (partyName) =>
            {
                try
                {
                    if (!IsValidPartyNumber)
                    {
                        return;
                    }

                    await SetPartyName(partyName);
                    inputField.interactable = true;
                }
                catch(Exception e)
                {
                    inputField.interactable = true;
                    ExceptionHandler.Instance.Handle(e);
                }

            }).AddTo(inputField);

            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }

        public void Show(int partyNumber)
        {
            // Edits are only handled once this has set a party number that PartyService knows.
            currentPartyNumber = partyNumber;
            ResetPartyName();
        }

        private void ResetPartyName()
        {
            inputField.text = CurrentPartyName;
            inputField.interactable = true;
        }

        private async Task SetPartyName(string newPartyName)
        {
            // The field is disabled first, so no further edit lands while the change is awaited.
            inputField.interactable = false;
            newPartyName = Trim(newPartyName);
            // The state RemoveUnacceptableCharacter means characters were dropped, and that flag
            // adds an extra note to whichever dialog follows.
            var result = inputField.CorrectText(newPartyName);
            var validPartyName = result.CorrectedText;
            var isCorrected = result.State == InputFieldExtentions.TextCorrectState.RemoveUnacceptableCharacter;
            // Length is checked after trimming and correction, so a name made only of spaces or
            // only of rejected characters counts as empty. The dialog's close action puts the
            // stored name back in the field.
            if (validPartyName.Length <= 0 || MaxPartyNameLength < validPartyName.Length)
            {
                ShowNameLengthAlertMessage(isCorrected);
                return;
            }

            // No request is sent when the name is unchanged. If ChangePartyName returns false, no
            // dialog appears, and the field still falls back to the stored name.
            if (CurrentPartyName != validPartyName)
            {
                if (await PartyService.Instance.ChangePartyName(
                        currentPartyNumber, validPartyName))
                {
                    ShowNameChangedMessage(isCorrected);
                }
            }

            ResetPartyName();
        }

        private void ShowNameLengthAlertMessage(bool isCorrected)
        {
            var message = $"1文字以上、{MaxPartyNameLength}文字以内で入力してください。";
            if (isCorrected)
            {
                message += "\n使用できない文字が含まれている場合、省かれます。";
            }

            SceneModel.View.ShowMessageDialog("確認", message, ResetPartyName);
        }

        private void ShowNameChangedMessage(bool isCorrected)
        {
            var message = isCorrected ? "使用できない文字が含まれていたため、\n対象の文字を省いて" : string.Empty;
            // CurrentPartyName is read from the service here, so the message shows the name as it
            // is stored after the change.
            message += $"第{currentPartyNumber}パーティの名前を「{CurrentPartyName}」に変更しました。";
            SceneModel.View.ShowMessageDialog("完了", message);
        }

        private string Trim(string str)
        {
            // Trims only the characters IsWhiteSpace accepts, and only at both ends, keeping inner
            // spaces. For "  ab " left stops at 2, right stops at 3 and is raised to 4, which
            // gives Substring(2, 2) = "ab".
            if (string.IsNullOrEmpty(str)) return string.Empty;
                
            var left = 0;
            for (; left < str.Length; left++)
            {
                if (!IsWhiteSpace(str[left])) break;
            }
            
            // 文字列に空白しかなかった場合は処理を終了する。
            if (str.Length <= left) return string.Empty;
            
            var right = str.Length - 1;
            for (; right > left; right--)
            {
                if (!IsWhiteSpace(str[right])) break;
            }

            ++right; // 対象の文字まで削らないように補正する。

            return str.Substring(left, right - left);
        }

        private bool IsWhiteSpace(char c)
        {
            // Ideographic space U+3000 counts alongside ASCII space and tab. Other whitespace,
            // such as newlines, is kept.
            return ' ' == c || (char)0x3000 == c || '\t' == c;
        }
    }
}
