/*
 * Row for a material source other than a quest stage. Initialize picks the layout by place: Shop
 * and Fishing turn on their icon and put the title in imageTitleText, Expedition turns on its icon
 * and writes TwoLineTitleText, and any other place writes only the inherited titleText.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Recipe;
using GeServerAgent.Security;
using UniRx;
using GeServerAgent.Utility;

namespace Gemini
{
    public class MaterialOtherPlaceIcon : MaterialPlaceIconBase
    {
        [SerializeField]
        protected Text imageTitleText;

        [SerializeField]
        private Image shopPlaceIcon;

        [SerializeField]
        private Image fishingPlaceIcon;

        [SerializeField]
        private Image expeditionPlaceIcon;

        [SerializeField]
        private GameObject TwoLineFrame;

        [SerializeField]
        protected Text TwoLineTitleText;

        [SerializeField]
        protected Image TwoLineLabel;

        /// <summary>
        /// Exposes the fishing icon image so callers can change it after Initialize.
        /// </summary>
        public Image FishingPlaceIcon
        {
            get { return fishingPlaceIcon; }
        }

        public void Initialize(string title, MaterialPlaceEnum place)
        {
            // The two-line frame is shown only for Expedition and hidden for every other place, so
            // this line also resets it on reuse.
            TwoLineFrame.SetActive(place == MaterialPlaceEnum.Expedition);

            switch (place)
            {
                case MaterialPlaceEnum.Shop:
                    shopPlaceIcon.gameObject.SetActive(true);
                    imageTitleText.text = title;
                    break;

                case MaterialPlaceEnum.Fishing:
                    fishingPlaceIcon.gameObject.SetActive(true);
                    imageTitleText.text = title;
                    break;

                case MaterialPlaceEnum.Expedition:
                    expeditionPlaceIcon.gameObject.SetActive(true);
                    TwoLineTitleText.text = title;
                    break;

                // No place icon is turned on in this case; only the plain title is set.
                default:
                    titleText.text = title;
                    break;
            }
        }

        /// <summary>
        /// Sets the label sprite inside the two-line frame, which Initialize shows only for
        /// Expedition.
        /// </summary>
        public void SetLabel(Sprite sp)
        {
            TwoLineLabel.sprite = sp;
        }

        protected override void OnSelect() { }

        protected override void OnUnselect() { }
    }
}
