/*
 * A dialog that shows a web view for the string passed to show, which the panel loads as a URL.
 * Deploy builds the panel once and resizes it for wider WebGL screens. Undeploy emits on
 * OnDialogClose so listeners learn the dialog is gone.
 */
using System;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace Gemini
{
    public class InGameWebViewDialog : DialogComponentBase<string>
    {
        /// <summary>
        /// Subscribers get one Unit each time the dialog is undeployed; hiding alone does not emit.
        /// </summary>
        public UniRx.Subject<Unit> OnDialogClose => _onDialogClose;

        private readonly UniRx.Subject<Unit> _onDialogClose = new UniRx.Subject<Unit>();

        [SerializeField] private InGameWebViewDialogPanel dialogPanelPrefab;   //! パネルのプレハブ

        private InGameWebViewDialogPanel _dialogPanel;      //! パネル

        #region 継承
        //--------------------------------------
        // 継承
        //--------------------------------------
        protected override async Task OnDialogDeploy()
        {
            if (null == _dialogPanel)
            {
                _dialogPanel = await dialogPanelPrefab.Deploy(dialogPanelPrefab, this, new LayoutOption());
                // The resize runs only with the first build, in the same branch, so it is not
                // applied again on later deploys.
                ScreenUtil.TryResizeForWiderScreenBasedOnWebGL(_dialogPanel.transform);
            }
        }

        protected override void OnDialogHide()
        {
        }

        protected override void OnDialogShow(string param)
        {
            // Needs a prior deploy, since _dialogPanel is only assigned in OnDialogDeploy.
            _dialogPanel.Refresh(param);
        }

        protected override void OnDialogUndeploy()
        {
            this._onDialogClose?.OnNext(Unit.Default);
        }
        #endregion
    }
}
