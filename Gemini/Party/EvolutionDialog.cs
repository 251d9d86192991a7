/*
 * Shows a completion message whose text depends only on a maximum level. The panel is built from
 * the serialized prefab during deploy, and each show refreshes it, so a show only updates the text
 * after deploy has run.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Utility;
using UnityEngine;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace Gemini.Party
{
    public class EvolutionDialog : DialogComponentBase<EvolutionDialog.ShowParameter>
    {
        public class ShowParameter
        {
            /// <summary>
            /// Formatted into the panel's first text line as the new level cap.
            /// </summary>
            public int MaxLevel;
        }

        /// <summary>
        /// Used only as the template; the instance created from it is kept in _dialogPanel.
        /// </summary>
        [SerializeField]
        private EvolutionDialogPanel dialogPanelPrefab;
        private EvolutionDialogPanel _dialogPanel;

        public Action OnOk;
        public Action OnCancel;

        protected override void OnDialogShow(EvolutionDialog.ShowParameter param)
        {
            // Skipped if the panel has not been deployed yet.
            _dialogPanel?.Refresh(param);
        }

        protected override void OnDialogHide()
        {
        }

        protected override async Task OnDialogDeploy()
        {
            // The panel is created once and reused on later deploys.
            if (null == _dialogPanel)
            {// 初回生成時
                _dialogPanel = await dialogPanelPrefab.Deploy(dialogPanelPrefab, this);
            }
        }

        protected override void OnDialogUndeploy()
        {
        }
    }
}
