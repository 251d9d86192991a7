/*
 * Dialog shell for editing the self-introduction text. Deploy creates the panel once from the
 * prefab and lets ScreenUtil resize it for wider WebGL screens. Show passes the current text and
 * the callback that receives the edited text to the panel's Initialize. Undeploy drops the panel
 * reference, so the next deploy builds a fresh one.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Service;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;
using UnityEngine;
using UniRx;

// <summary>
// 自己紹介設定用ダイアログ
// </summary>
namespace Gemini{
    public class SelfIntroductionSettingDialog : DialogComponentBase<SelfIntroductionSettingDialog.ShowParameterType> {
        public class ShowParameterType
        {
            public Action<string> OnReflectMainPanel { get; }
            public string CurrentText { get; }

            /// <summary>
            /// Both values are fixed at construction; the callback may be null, because the panel
            /// invokes it with a null-conditional call.
            /// </summary>
            public ShowParameterType(Action<string> onReflectMainPanel, string currentText)
            {
                OnReflectMainPanel = onReflectMainPanel;
                CurrentText = currentText;
            }
        }

        #region SerializeFields

        [SerializeField] private SelfIntroductionSettingDialogPanel panelPrefab;

        #endregion

        #region Privates

        private SelfIntroductionSettingDialogPanel _panel;

        #endregion

        protected override async Task OnDialogDeploy()
        {
            if (null == _panel) {
                _panel = await panelPrefab.Deploy<SelfIntroductionSettingDialogPanel>(panelPrefab, this, new LayoutOption());
                
                ScreenUtil.TryResizeForWiderScreenBasedOnWebGL(_panel.transform);
            }
        }

        protected override void OnDialogUndeploy() {
            _panel = null;
        }

        protected override void OnDialogHide() {
        }

        protected override void OnDialogShow(ShowParameterType param) {
            // Needs a prior deploy, because _panel is only assigned in OnDialogDeploy.
            _panel.Initialize(param.CurrentText, param.OnReflectMainPanel);
        }


    }
}
