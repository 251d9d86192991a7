/*
 * Panel content for the rarity confirmation dialog. OnPanelDeploy wires the controls once: the OK
 * button is interactable only while the check toggle is on, OK runs the stored OnOk callback, and
 * Cancel hides the parent dialog. Refresh stores the parameter, clears the toggle and fills both
 * text lines with the target type.
 */
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Party {

    /// <summary>
    /// 強化合成確認ダイアログパネルWP
    /// </summary>
    public class UnitEnhanceRarityConfirmDialogPanel : DialogPanelBase<UnitEnhanceRarityConfirmDialog, UnitEnhanceRarityConfirmDialog.ShowParameter> {

        /// <summary>
        /// ダイアログパネルの背景をありにする
        /// </summary>
        public override bool UseDialogFrame {
            get { return true; }
        }

        /// <summary>
        /// ダイアログの現在の情報を再取得する
        /// </summary>
        public void Refresh(UnitEnhanceRarityConfirmDialog.ShowParameter param) {
            _param = param;
            // Clearing the toggle on every refresh means the box must be ticked again before OK
            // becomes usable.
            checkToggle.isOn = false;
            // For example, Type "ガーディアン" gives "SR以上のガーディアンが含まれています".
            dialogDescriptionRedText.text = "SR以上の" + param.Type + "が含まれています";
            dialogDescriptionBrownText.text = param.Type + "を消費しますか？";
        }

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption) {
            Title = "強化合成確認";
            checkToggle.OnValueChangedAsObservable().Subscribe(b => {
                okButton.interactable = b;
            }).AddTo(this);

            okButton.OnClick(b => {
                // OK does not hide the dialog itself; closing is left to the OnOk callback. Until
                // Refresh has set _param, pressing OK does nothing.
                _param?.OnOk?.Invoke();
            });
            cancelButton.OnClick(b => {
                _parentDialog.Hide();
            });

            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy() {
        }

        [SerializeField]
        private Toggle checkToggle;

        [SerializeField]
        private Button okButton;

        [SerializeField]
        private Button cancelButton;

        [SerializeField]
        private Text dialogDescriptionRedText;

        [SerializeField]
        private Text dialogDescriptionBrownText;

        private UnitEnhanceRarityConfirmDialog.ShowParameter _param;
    }
}
