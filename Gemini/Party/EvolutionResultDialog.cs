/*
 * Shows an evolution result by passing the before and after units to a panel built from a prefab.
 * Deploy creates that panel once and turns off the dimmer behind the dialog. Each show awaits the
 * panel's Refresh and then runs the caller's callback, so the callback sees a filled panel.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using GeServerAgent.Utility;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace Gemini.Party
{
    public class EvolutionResultDialog : PageDialogComponentBase<PartyPageModel, EvolutionResultDialog.ShowParameter>
    {
        /// <summary>
        /// Read-only bundle for one show: the units before and after, and an optional action that
        /// runs once the panel has refreshed.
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

        [SerializeField]
        private EvolutionResultPanel dialogPanelPrefab;
        private EvolutionResultPanel _dialogPanel;

        public Action OnOk;
        public Action OnCancel;

        protected override async void OnDialogShow(EvolutionResultDialog.ShowParameter param)
        {
            await _dialogPanel?.Refresh(param.Before, param.After, PageModel);
            param.OnAfterShow?.Invoke();
        }

        protected override void OnDialogHide()
        {
        }

        protected override async Task OnDialogDeploy()
        {
            // The null check makes repeated deploys reuse one panel instead of building another
            // from the prefab.
            if (null == _dialogPanel)
            {// 初回生成時
                _dialogPanel = await dialogPanelPrefab.Deploy(dialogPanelPrefab, this);
            }

            // 背景画像を消す
            Dimmer.gameObject.SetActive(false);
        }

        protected override void OnDialogUndeploy()
        {
        }
    }
}
