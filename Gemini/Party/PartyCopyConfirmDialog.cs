/*
 * Confirmation step of the party copy flow, as a dialog shell. On deploy it builds its panel from
 * the serialized prefab. On each show it pushes the caller's parameters into the panel's reactive
 * Param, which the panel observes to rebuild its destination icons. Undeploy drops the panel
 * reference, so the next deploy creates a new one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static GeServerAgent.ServerProvider;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Party
{
    public class PartyCopyConfirmDialog :
        DialogComponentBase<PartyCopyConfirmDialog.ShowParameter>
    {
        [SerializeField]
        private PartyCopyConfirmDialogPanel panelPrefab;

        public class ShowParameter
        {
            public List<int> SelectedPartyNumbers { get; set; } = new List<int>();
            public Action OnConfirm { get; set; }
            public Action OnCancel { get; set; }
        }

        private PartyCopyConfirmDialogPanel _panel;

        private ShowParameter _param;

        protected override async Task OnDialogDeploy()
        {
            if (_panel == null)
            {
                // The null check stops a second deploy from creating another panel while one is
                // still held.
                _panel = await panelPrefab.Deploy(panelPrefab, this);
                ScreenUtil.TryResizeForWiderScreen(_panel.transform);
            }
        }

        protected override void OnDialogHide()
        {
        }

        protected override void OnDialogShow(ShowParameter param)
        {
            // Show must come after deploy, because this line dereferences the panel created there.
            _param = param;
            _panel.Param.Value = _param;
        }

        protected override void OnDialogUndeploy()
        {
            _panel = null;
        }
    }
}
