/*
 * Dialog that shows an enhancement result. ShowParameter carries the EnhanceResult and a close
 * callback. OnDialogShow makes the dimmer transparent and stores the parameter, the panel is
 * created once from the prefab, and Refresh awaits the panel's Show with the stored parameter.
 * Hiding runs OnClose.
 */
using System.Threading.Tasks;
using GeServerAgent.Model;
using UnityEngine;

namespace Gemini.Party {

    /// <summary>
    /// 強化結果ダイアログWP
    /// </summary>
    public class UnitEnhanceResultDialog : DialogComponentBase<UnitEnhanceResultDialog.ShowParameter> {

        /// <summary>
        /// ダイアログパラメータ
        /// </summary>
        public class ShowParameter {
            public EnhanceResult EnhanceResult;
            public System.Action OnClose;
            public ShowParameter(EnhanceResult enhanceResult, System.Action onClose) {
                EnhanceResult = enhanceResult;
                OnClose = onClose;
            }
        }

        /// <summary>
        /// ダイアログの現在の情報を再取得する
        /// </summary>
        public async Task Refresh() {
            // Depends on OnDialogDeploy and OnDialogShow having set _panel and _param first.
            await _panel.Show(_param);
        }

        protected override void OnDialogShow(ShowParameter param) {
            // An alpha of 0 leaves the screen behind undarkened. The null-conditional skips this
            // step when there is no dimmer or image.
            Dimmer?.Image?.SetAlpha(0);
            _param = param;
        }

        protected override void OnDialogHide() {
            // Expects OnDialogShow to have set _param before the dialog is hidden; only the
            // callback itself is null-checked.
            _param.OnClose?.Invoke();
        }

        protected override async Task OnDialogDeploy() {
            if (null == _panel) { // ダイアログが重複して呼ばれるケースが見つかっているのでnullがどうかでとりあえず対処
                // ダイアログのパネルプレハブで、WPを初期化する。
                _panel = await panelPrefab.Deploy<UnitEnhanceResultDialogPanel>(panelPrefab, this);
            }
        }

        protected override void OnDialogUndeploy() {
        }

        [SerializeField]
        private UnitEnhanceResultDialogPanel panelPrefab;
        private UnitEnhanceResultDialogPanel _panel;

        private ShowParameter _param;
    }
}
