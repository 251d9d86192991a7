/*
 * Dialog hosting one panel, which is deployed from the prefab on first deploy and reused after
 * that, with a bottom margin of 5. Each deploy switches the dimmer off. Show and hide do nothing,
 * and ShowParameter carries no data.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
    public class RaidReliefReqestDialog : PageDialogComponentBase<QuestModel, RaidReliefReqestDialog.ShowParameter>
    {
        [SerializeField] private RaidReliefReqestDialogPanel dialogPanelPrefab;
        private RaidReliefReqestDialogPanel _dialogPanel;
        private static RaidReliefReqestDialog _dialogInstance;
        /// <summary>
        /// The cast throws if the deployer is not a MonoBehaviour.
        /// </summary>
        internal MonoBehaviour Parent => (MonoBehaviour)Deployer;

        protected override void OnDialogShow(ShowParameter param)
        {
        }

        protected override void OnDialogHide()
        {
        }

        protected override async Task OnDialogDeploy()
        {
            if (_dialogPanel == null)
            {
                var layout = new LayoutOption();
                layout.MarginBottom = 5;

                _dialogPanel = await dialogPanelPrefab.Deploy(dialogPanelPrefab, this, layout);
            }
            Dimmer.Enabled = false;
        }

        protected override void OnDialogUndeploy()
        {
            // Clears the static instance reference on undeploy.
            _dialogInstance = null;
        }

        public class ShowParameter
        {
            public ShowParameter()
            {
            }

        }
    }
}
