using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Recipe;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// Asks whether to finish a recipe in progress at once for gems; the panel is created on the
    /// first deploy and reused, and each show fills it with the recipe and the gem cost.
    /// </summary>
    public class CreationCompleteImmediatelyDialog : DialogComponentBase<CreationCompleteImmediatelyDialog.ShowParameter>
    {
        [SerializeField]
        private CreationCompleteImmediatelyDialogPanel panelPrefab;
        private CreationCompleteImmediatelyDialogPanel _panel;

        public class ShowParameter
        {
            public RecipeEntity Recipe { get; set; }
            public int RequiredGemCount { get; set; }
            /// <summary>Runs when the player agrees, before the dialog hides.</summary>
            public Action OnOK { get; set; }
        }

        protected override async void OnDialogShow(ShowParameter param)
        {
            try
            {
                await _panel.Show(param);
            }
            catch (Exception e)
            {
                ExceptionHandler.Instance.Handle(e);
            }
        }

        protected override void OnDialogHide()
        {
        }

        protected override async Task OnDialogDeploy()
        {
            if (_panel == null)
            {
                _panel = await panelPrefab.Deploy<CreationCompleteImmediatelyDialogPanel>(panelPrefab, this, new LayoutOption());
            }
        }

        protected override void OnDialogUndeploy()
        {
        }
    }
}
