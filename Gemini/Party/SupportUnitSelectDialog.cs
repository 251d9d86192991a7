/*
 * Dialog shell for picking support units. It deploys its panel once with a fixed height of 570. On
 * each show it asks the panel to rebuild its unit list from the given parameters. Undeploy drops
 * the panel, so the next deploy builds a new one.
 */
using System;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using UniRx;
using UnityEngine;

namespace Gemini.Party
{
    public class SupportUnitSelectDialog :
        DialogComponentBase<SupportUnitSelectDialog.ShowParameter>
    {
        [SerializeField]
        private SupportUnitSelectDialogPanel panelPrefab;

        public class ShowParameter
        {
            public Action OnConfirm { get; set; }
        }

        private SupportUnitSelectDialogPanel _panel;
        private ShowParameter _param;

        protected override async Task OnDialogDeploy()
        {
            if (_panel == null)
            {
                var option = new LayoutOption();
                option.Height = 570;
                _panel = await panelPrefab.Deploy(panelPrefab, this, option);

                ScreenUtil.TryResizeForWiderScreen(_panel.transform);
            }
        }

        protected override void OnDialogHide()
        {
        }

        protected override void OnDialogShow(ShowParameter param)
        {
            _param = param;
            // The rebuild runs from a one-value observable tied to this component, so OnDialogShow
            // does not await the async panel call. The subscription is disposed along with this
            // object.
            Observable.ReturnUnit().Subscribe(async _ =>
            {
                await _panel.CreateEditIcons(_param);
            }).AddTo(this);
        }

        protected override void OnDialogUndeploy()
        {
            _panel = null;
        }
    }
}
