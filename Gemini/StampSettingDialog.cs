/*
 * Dialog shell for choosing a profile stamp. Deploy builds the panel once from the prefab and may
 * resize it for wider WebGL screens, and undeploy drops the reference. Show hands the whole
 * parameter, with the currently set stamp id and the change callback, to the panel.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Profile.Item;
using GeServerAgent.Model.Service;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;
using UnityEngine;

// <summary>
// スタンプ設定用ダイアログ
// </summary>
namespace Gemini{
    public class StampSettingDialog : DialogComponentBase<StampSettingDialog.ShowParameterType> {
        public class ShowParameterType{
            public long settingStampId;
            /// <summary>
            /// Receives the chosen stamp id and its sprite; the panel calls it only after the user
            /// has tapped a stamp icon.
            /// </summary>
            public Action<long, Sprite> changeStamp ;
        }
        #region SerializeFields

        [SerializeField] private StampSettingDialogPanel panelPrefab = null;

        #endregion

        #region Privates

        private StampSettingDialogPanel _panel = null;

        #endregion

        protected override async Task OnDialogDeploy(){
            if (null == _panel) {
                _panel = await panelPrefab.Deploy<StampSettingDialogPanel>(panelPrefab, this, new LayoutOption());
                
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
