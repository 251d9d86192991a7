/*
 * Destination-picking step of the party copy flow, as a dialog shell. It deploys its panel once,
 * hands each show's parameters to the panel through its reactive Param, and forgets the panel on
 * undeploy. The panel invokes the OnConfirm in these parameters only after the follow-up
 * confirmation dialog has completed the copy.
 */
using System;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using UnityEngine;

namespace Gemini.Party
{
    public class PartyCopySelectDialog :
        DialogComponentBase<PartyCopySelectDialog.ShowParameter>
    {
        [SerializeField]
        private PartyCopySelectDialogPanel panelPrefab;

        public class ShowParameter
        {
            public Action OnConfirm { get; set; }
        }

        private PartyCopySelectDialogPanel _panel;
        private ShowParameter _param;

        protected override async Task OnDialogDeploy()
        {
            if (_panel == null)
            {
                _panel = await panelPrefab.Deploy(panelPrefab, this);
                ScreenUtil.TryResizeForWiderScreen(_panel.transform);
            }
        }

        protected override void OnDialogHide()
        {
        }

        protected override void OnDialogShow(ShowParameter param)
        {
            _param = param;
            _panel.Param.Value = _param;
        }

        protected override void OnDialogUndeploy()
        {
            _panel = null;
        }
    }
}
