/*
 * A dialog that deploys its HomeMenuDialogPanel on first deploy and calls an optional callback
 * when it is hidden.
 */
using System;
using System.Threading.Tasks;
using TORVATRA.Unity;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Gemini
{
    public class HomeMenuDialog : DialogComponentBase<HomeMenuDialog.ShowParameter>
    {
        [SerializeField] private HomeMenuDialogPanel dialogPanel;
        HomeMenuDialogPanel _dialogPanel;
        UnityAction _onDialogHide;
        public override bool Animation => true;

        protected override async Task OnDialogDeploy()
        {
            if (_dialogPanel == null)
            {
                // The guard keeps repeated deploys from creating a second panel; undeploy resets
                // the field, so the next deploy builds a new one.
                _dialogPanel = await dialogPanel.Deploy<HomeMenuDialogPanel>(dialogPanel, this, new LayoutOption());
            }
        }

        protected override void OnDialogUndeploy()
        {
            _dialogPanel = null;
            _onDialogHide = null;
        }

        protected override void OnDialogShow(ShowParameter param)
        {
            // The callback is replaced on each show and may be null, since hiding invokes it with
            // a null check.
            _onDialogHide = param.OnDialogHide;
        }

        protected override void OnDialogHide()
        {
            _onDialogHide?.Invoke();
        }

        public class ShowParameter
        {
            public UnityEngine.Events.UnityAction OnDialogHide;
        }
    }
}
