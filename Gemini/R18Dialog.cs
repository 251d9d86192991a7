/*
 * Shows a confirmation dialog with OK and cancel callbacks. The dialog deploys its panel from a
 * prefab, then passes each ShowParameter to that panel, which calls the chosen callback.
 */
using System;
using System.Threading.Tasks;
using Gemini;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class R18Dialog : DialogComponentBase<R18Dialog.ShowParameter>
    {
        public class ShowParameter
        {
            public Action OnOk;
            public Action OnCancel;
            public ShowParameter(Action onOk, Action onCancel)
            {
                OnOk = onOk;
                OnCancel = onCancel;
            }
        }

        #region SerializeField
        [SerializeField] private R18DialogPanel panelPrefab;
        #endregion

        private R18DialogPanel _panel;

        protected override async Task OnDialogDeploy()
        {
            if (_panel == null)
            {
                _panel = await panelPrefab.Deploy<R18DialogPanel>(panelPrefab, this);
                _panel.transform.TryResizeForWiderScreen();
            }
        }

        protected override void OnDialogHide()
        {
            // Clearing the reference on hide makes the next OnDialogDeploy build a fresh panel
            // from the prefab. OnDialogShow needs a deploy to have set it first.
            _panel = null;
        }

        protected override void OnDialogShow(ShowParameter param)
        {
            _panel.Refresh(param);
        }

        protected override void OnDialogUndeploy()
        {
        }
    }
}
