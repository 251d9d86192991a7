/*
 * A dialog that hosts a LimitBreakResultDialogPanel showing the before and after of a limit break.
 * OnDialogDeploy creates the panel, and OnDialogShow fills it from the ShowParameter. OnDialogShow
 * then sets the close callback to report the after unit as a completed limit break, and finally
 * invokes OnAfterShow.
 */
using GeServerAgent.Model.Entity.ViewModel.Unit;
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini.Party
{
    public class LimitBreakResultDialog : PageDialogComponentBase<PartyPageModel, LimitBreakResultDialog.ShowParameter>
    {
        /// <summary>
        /// The properties have private setters, so the values are fixed by the constructor.
        /// OnAfterShow may be null.
        /// </summary>
        public class ShowParameter
        {
            public UnitEntity Before { get; private set; }
            public UnitEntity After { get; private set; }

            public Action OnAfterShow { get; private set; }

            public ShowParameter(UnitEntity before, UnitEntity after, Action onAfterShow)
            {
                Before = before;
                After = after;
                OnAfterShow = onAfterShow;
            }
        }

        [SerializeField] private LimitBreakResultDialogPanel resultDialogPanelPrefab = null;
        private LimitBreakResultDialogPanel _resultDialogPanel;

        /// <summary>
        /// This is async void: the close callback and OnAfterShow take effect only after the
        /// panel's refresh has loaded its image. Whoever shows the dialog is not made to wait for
        /// this.
        /// </summary>
        protected override async void OnDialogShow(ShowParameter parameter)
        {
            await _resultDialogPanel.Refresh(parameter);
            OnCloseButtonClick = () =>
            {
                PageModel.LimitBreakPanel.CompleteLimitBreak(parameter.After);
            };
            parameter.OnAfterShow?.Invoke();
        }

        protected override void OnDialogHide()
        {
        }

        protected override async Task OnDialogDeploy()
        {
            _resultDialogPanel = await resultDialogPanelPrefab.Deploy(resultDialogPanelPrefab,
                this,
                new LayoutOption());
        }

        protected override void OnDialogUndeploy()
        {
        }
    }
}
