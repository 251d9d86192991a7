/*
 * Opens the guest setting dialog by deploying its panel prefab and handing it the show parameters.
 * The parameters carry the current guest squad number and a callback that takes an int. Deploy
 * creates the panel once and resizes it for wider screens, and Undeploy drops the reference.
 * OnDialogShow passes the parameters to the panel's Initialize, so deploy has to run before show.
 */
using UnityEngine;
using System.Threading.Tasks;
using System;

namespace Gemini
{
    public class GuestSettingDialog : DialogComponentBase<GuestSettingDialog.ShowParameterType>
    {
        public class ShowParameterType
        {
            public Action<int> OnReflectMainPanel { get; }
            public int currentGuestSquadNumber;

            public ShowParameterType(Action<int> onReflectMainPanel , int squadNumber)
            {
                this.OnReflectMainPanel = onReflectMainPanel;
                this.currentGuestSquadNumber = squadNumber;
            }
        }

        [SerializeField] private GuestSettingDialogPanel panelPrefab;
        private GuestSettingDialogPanel _panel;

        protected override async Task OnDialogDeploy()
        {
            // 表示は何度も移動や変更をするかもしれないので、Deploy（初期化）は初めの一回だけ行う.
            if (null == _panel)
            {
                _panel = await this.panelPrefab.Deploy<GuestSettingDialogPanel>(this.panelPrefab, this, new LayoutOption());
                ScreenUtil.TryResizeForWiderScreenBasedOnWebGL(_panel.transform);
            }
        }

        protected override void OnDialogUndeploy()
        {
            // Clearing the reference makes the next OnDialogDeploy create a new panel.
            _panel = null;
        }

        protected override void OnDialogHide()
        {
        }

        protected override void OnDialogShow(ShowParameterType param)
        {
            _panel.Initialize(param);
        }
    }
}
