/*
 * A dialog that holds one bait panel. Deploy creates the panel from the serialized prefab with a
 * default ListLayoutOption, and each show passes through to the panel's OnShow.
 */
namespace Gemini
{
    using UnityEngine;

    public class FishingBaitDialog
        : DialogComponentBase<FishingBaitDialog.ShowParameter>
    {
        [SerializeField]
        private FishingBaitDialogPanel fishingBaitPanel;
        private FishingBaitDialogPanel _fishingBaitPanel;
        private FishingBaitList _fishingBaitList;

        public class ShowParameter
        {
        }

        protected override void OnDialogShow(ShowParameter param)
        {
            // The null-conditional makes a show before deploy has set the panel do nothing.
            this._fishingBaitPanel?.OnShow();
        }

        protected override void OnDialogHide()
        {
        }

        protected override async global::System.Threading.Tasks.Task OnDialogDeploy()
        {
            var listLayoutOption = new ListLayoutOption();

            // Deployed every time the dialog deploys, replacing any earlier panel reference.
            this._fishingBaitPanel = await this.fishingBaitPanel.Deploy<FishingBaitDialogPanel>(
                this.fishingBaitPanel, this, listLayoutOption);
        }

        protected override void OnDialogUndeploy()
        {
        }
    }
}
