/*
 * A dialog that initializes its panel with the scene model during deploy and passes each show
 * parameter on to the panel; the parameter carries no data.
 */
using System.Threading.Tasks;
using GeServerAgent.Security;
using UnityEngine;

namespace Gemini
{
    public class JukeboxDialog : DialogComponentBase<JukeboxDialog.ShowParameter>
    {
        [SerializeField] private JukeboxDialogPanel panel;

        public override bool Animation => true;

        protected override async Task OnDialogDeploy()
        {
            // Awaited, so deploy finishes only after the panel has been initialized.
            await panel.Initialize(this.SceneModel);
        }

        protected override void OnDialogUndeploy()
        {
        }

        protected override void OnDialogShow(ShowParameter parameter)
        {
            panel.Show(parameter);
        }

        protected override void OnDialogHide()
        {
        }

        public class ShowParameter
        {
        }
    }
}
