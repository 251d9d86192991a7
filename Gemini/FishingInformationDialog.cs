/*
 * A dialog shell for the fishing information panel. Deploy creates the panel from the serialized
 * prefab once and reuses it on later deploys, and every show calls the panel's OnShow. Animation
 * is turned on, while hide and undeploy do nothing.
 */
using System.Threading.Tasks;
using UnityEngine;


namespace Gemini
{
    public class FishingInformationDialog : DialogComponentBase<FishingInformationDialog.ShowParameter>
    {
        public class ShowParameter
        {
        }

        /// <summary>
        /// ダイアログコンテンツ
        /// </summary>
        [SerializeField]
        private FishingInformationDialogPanel informationPanelPrefab = default;

        private FishingInformationDialogPanel _informationPanel;

        public override bool Animation => true;


        #region overrideなメソッド
        protected override async Task OnDialogDeploy()
        {
            var layoutOption = new LayoutOption();

            // コンテンツを生成する.
            if (_informationPanel == null)
            {
                _informationPanel = await informationPanelPrefab.Deploy(informationPanelPrefab, this, layoutOption);
            }
        }

        protected override void OnDialogHide()
        {
        }

        protected override void OnDialogShow(ShowParameter param)
        {
            // If the panel has not been created yet, the ?. makes a show do nothing rather than
            // throw.
            _informationPanel?.OnShow();
        }

        protected override void OnDialogUndeploy()
        {

        }
        #endregion
    }
}
