/*
 * Dialog shell for choosing a profile theme. Deploy builds the panel once from the prefab and may
 * resize it for wider WebGL screens, and undeploy drops the reference. Show hands the currently
 * set theme id and the asynchronous change callback to the panel.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Profile.Item;
using GeServerAgent.Model.Service;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;
using UnityEngine;

// <summary>
// テーマ設定用ダイアログ
// </summary>
namespace Gemini{
    public class ThemaSettingDialog : DialogComponentBase<ThemaSettingDialog.ShowParameterType> {
        public class ShowParameterType{
            public long settingThemeId;
            /// <summary>
            /// Receives the chosen theme's id, name and resource path; the panel awaits it before
            /// closing and calls it only after an icon tap.
            /// </summary>
            public Func<long, string, string, Task> changeTheme ;
        }
        #region SerializeFields

        [SerializeField] private ThemaSettingDialogPanel panelPrefab = null;

        #endregion

        #region Privates

        private ThemaSettingDialogPanel _panel = null;

        #endregion

        protected override async Task OnDialogDeploy(){
            if (null == _panel) {
                _panel = await panelPrefab.Deploy<ThemaSettingDialogPanel>(panelPrefab, this, new LayoutOption());
                
                ScreenUtil.TryResizeForWiderScreenBasedOnWebGL(_panel.transform);
            }
        }

        protected override void OnDialogUndeploy(){
            _panel = null;
        }

        protected override void OnDialogHide(){
        }

        protected override void OnDialogShow(ShowParameterType param){
            // Needs a prior deploy, because _panel is only assigned in OnDialogDeploy.
            _panel.Initialize(param);
        }
    }
}
