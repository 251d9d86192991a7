/*
 * Confirmation dialog shown before consuming targets that include items rated SR or higher. The
 * caller supplies OK and close callbacks and a target type through ShowParameter. OnDialogShow
 * stores the parameter, the panel is deployed once from the prefab, and Refresh pushes the stored
 * parameter into the panel to rebuild its text. Hiding the dialog runs the OnClose callback.
 */
using System.Threading.Tasks;
using GeServerAgent.Model;
using UniRx;
using UnityEngine;

namespace Gemini.Party {

    /// <summary>
    /// 強化合成確認ダイアログWP
    /// </summary>
    public class UnitEnhanceRarityConfirmDialog : DialogComponentBase<UnitEnhanceRarityConfirmDialog.ShowParameter> {
        /// <summary>
        /// ダイアログパラメータ
        /// </summary>
        public class ShowParameter {
            public System.Action OnOk;
            public System.Action OnClose;
            public string Type;

            public ShowParameter(System.Action onOk, System.Action onClose, EnhanceTargetType type) {
                OnOk = onOk;
                OnClose = onClose;
                // Converts the target type into the Japanese noun inserted into the panel text.
                // Any type not listed falls back to the unit label.
                switch (type) {
                    case EnhanceTargetType.Unit:
                        Type = "ユニット";
                        break;
                    case EnhanceTargetType.Guardian:
                        Type = "ガーディアン";
                        break;
                    case EnhanceTargetType.Accessory:
                        Type = "装飾品";
                        break;
                    default:
                        Type = "ユニット";
                        break;
                }
            }
        }

        /// <summary>
        /// ダイアログの現在の情報を再取得する
        /// </summary>
        public void Refresh() {
            // OnDialogDeploy and OnDialogShow must have run first. Before then, _panel and _param
            // are null.
            _panel.Refresh(_param);
        }

        protected override void OnDialogShow(ShowParameter param) {
            _param = param;
        }

        protected override void OnDialogHide() {
            // The null-conditional calls mean that hiding before any show, or hiding without a
            // close callback, does nothing.
            _param?.OnClose?.Invoke();
        }

        protected override async Task OnDialogDeploy() {
            if (null == _panel) { // ダイアログが重複して呼ばれるケースが見つかっているのでnullがどうかでとりあえず対処
                // ダイアログのパネルプレハブで、WPを初期化する。
                _panel = await panelPrefab.Deploy<UnitEnhanceRarityConfirmDialogPanel>(panelPrefab, this);
            }
        }

        protected override void OnDialogUndeploy() {
        }

        [SerializeField]
        private UnitEnhanceRarityConfirmDialogPanel panelPrefab;
        private UnitEnhanceRarityConfirmDialogPanel _panel;

        private ShowParameter _param;
    }
}
