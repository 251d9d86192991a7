/*
 * Confirmation dialog shown before a limit break or evolution, wrapping a single
 * PartyLimitBreakConfirmationDialogPanel. OnDialogDeploy creates the panel once and routes its OK
 * and Cancel buttons to hide this dialog and then invoke the caller's OnOk or OnCancel. SwitchText
 * and SetLevelText forward to the panel, so the dialog must be deployed before either is called.
 */
#nullable enable

using System;
using System.Threading.Tasks;
using UnityEngine;


namespace Gemini.Party
{
    public class PartyLimitBreakConfirmationDialog
        : PageDialogComponentBase<PartyPageModel, PartyLimitBreakConfirmationDialog.ShowParameter>
    {
        /// <summary>
        /// Carries no data; the content is set through SwitchText and SetLevelText instead.
        /// </summary>
        public class ShowParameter
        {
            public ShowParameter() { }
        }

        [SerializeField]
        private PartyLimitBreakConfirmationDialogPanel? dialogPanelPrefab = default!;

        private PartyLimitBreakConfirmationDialogPanel? _dialogPanel = default!;

        public Action? OnOk;
        public Action? OnCancel;

        // ----------------------------------------------------------------------------

        protected override void OnDialogShow(ShowParameter param)
        {
        }

        protected override void OnDialogHide()
        {
        }

        protected override async Task OnDialogDeploy()
        {
            if (null == _dialogPanel)
            {
                _dialogPanel = await dialogPanelPrefab!.Deploy<PartyLimitBreakConfirmationDialogPanel>(
                    dialogPanelPrefab!,
                    this,
                    new LayoutOption()
                    {
                        Height = 300,
                    }
                );

                // Hide runs before the caller's callback, so the dialog is already closed when
                // OnOk or OnCancel runs.
                _dialogPanel.OnOk = () =>
                {
                    Hide();
                    OnOk?.Invoke();
                };

                _dialogPanel.OnCancel = () =>
                {
                    Hide();
                    OnCancel?.Invoke();
                };
            }
        }

        public void SwitchText(bool isEvolutionState)
        {
            _dialogPanel!.SwitchText(isEvolutionState);
        }

        /// <summary>
        /// Levels are only converted to strings here; the panel adds the display prefix and arrow.
        /// </summary>
        public void SetLevelText(int beforeLevel, int afterLevel)
        {
            _dialogPanel!.BeforeLevelText = beforeLevel.ToString();
            _dialogPanel!.AfterLevelText = afterLevel.ToString();
        }

        protected override void OnDialogUndeploy()
        {
            // 他で解放しているのでしていない
        }
    }
}
