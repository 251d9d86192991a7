/*
 * Asks the player in a yes/no dialog whether to follow a link. Yes opens linkText with
 * Application.OpenURL when it is not empty, then advances. Cancel reloads the command loader at
 * gotoLabel and continues from the command it returns.
 */
using UnityEngine;

namespace Gemini.Scenario
{
    public class ScLink : ScenarioCommand
    {
        //ダイアログ文章
        [SerializeField]
        [Tooltip("リンク説明文")]
        private string dialogText;

        //移動先の文章
        [SerializeField]
        [Tooltip("移動先のリンク")]
        private string linkText;

        //移動先のラベルID
        [SerializeField]
        [Tooltip("Noを押したときの移動先")]
        private string gotoLabel;

        public ScLink() { }

        /// <summary>
        /// Sets all three fields when the command is built in code; the parameterless constructor
        /// leaves them to their serialized values.
        /// </summary>
        public ScLink(string inDialogText, string inLinkText, string inGotoLabel) 
        {
            dialogText = inDialogText;
            linkText = inLinkText;
            gotoLabel = inGotoLabel;
        }

        public override void OnStart(ScenarioMainModel model)
        {
            model.OnShowYesNoDialog(new ScenarioYesNoDialog.ShowParameterType()
            {
                TitleText = "確認",
                DescriptionText = dialogText,
                OnClickYes = () =>
                {
                    if (!string.IsNullOrEmpty(linkText))
                    {
                        Application.OpenURL(linkText);
                    }
                    ToNextState();
                },
                OnClickCancel = () =>
                {
                    // The command handed to the reload callback becomes nextCommand before
                    // advancing, so ToNextState can move to it instead of the command after this
                    // one.
                    commandLoader.Reload(this, gotoLabel, (command) =>
                    {
                        nextCommand = command;
                        ToNextState();
                    });
                },
                IsVisibleDescriptionFrame = false
            });
        }
    }
}
