/*
 * Asks the player to confirm a party sale. The panel is deployed once and reused, and each show
 * gives it wrapped ok and cancel handlers plus the event-unit flag. The cancel wrapper hides this
 * dialog before calling the caller's cancel. The ok wrapper leaves hiding to the panel.
 */
using System.Threading.Tasks;

namespace Gemini.Party
{
    /// <summary>
    /// パーティ売却確認ダイアログ
    /// </summary>
    public class PartySellConfirmationDialog : PageDialogComponentBase<PartyPageModel, PartySellConfirmationDialog.ShowParameter>
    {
        public class ShowParameter
        {
            public System.Action ok;
            public System.Action cancel;
            public bool hasEventUnit;   // イベントユニットを含んでいるか
        }

        PartySellConfirmationDialogPanel _dialogPanel;

        protected override void OnDialogShow(ShowParameter param)
        {
            this._dialogPanel.Initialize(
                () =>
                {
                    // Nothing is hidden here, because the panel's ok handler already hides this
                    // dialog before it either runs this callback or asks a second question.
                    param.ok?.Invoke();
                },
                () =>
                {
                    this.Hide();
                    param.cancel?.Invoke();
                },
                param.hasEventUnit
            );
        }

        protected override void OnDialogHide()
        {
        }

        [UnityEngine.SerializeField]
        PartySellConfirmationDialogPanel dialogPanelPrefab;

        /// <summary>
        /// The null check keeps the panel across repeated deploys, so Initialize simply replaces
        /// its delegates on each show.
        /// </summary>
        protected override async Task OnDialogDeploy()
        {
            if (null == _dialogPanel)
            {
                this._dialogPanel = await this.dialogPanelPrefab.Deploy(
                    this.dialogPanelPrefab,
                    this,
                    new Gemini.LayoutOption(),
                    null
                );
            }
        }

        protected override void OnDialogUndeploy()
        {
        }
    }
}
