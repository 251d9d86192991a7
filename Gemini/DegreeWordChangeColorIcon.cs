/*
 * Shows one colour choice in the title colour picker: a swatch tinted with the colour, the
 * colour's label and its ProfileDegreeWordColorType. DegreeSettingDialogPanel reads these back
 * through the getters. It compares the swatch colour to its current colour to pick the label's
 * highlight, and it takes the type and label when the icon is clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.Define;

namespace Gemini
{
    public class DegreeWordChangeColorIcon : IconBase
    {
        [SerializeField] private Image colorImage;
        [SerializeField] private Text colorText;

        private ProfileDegreeWordColorType colorType;

        public Image _colorImage
        {
            get { return colorImage; }
        }

        public Text _colorText
        {
            get { return colorText; }
        }

        public ProfileDegreeWordColorType _colorType
        {
            get { return colorType; }
        }
        private System.DateTime createTime;

        public void Initialize(Color color, ProfileDegreeWordColorType type, string text)
        {
            this.colorImage.color = color;
            this.colorType = type;
            this.colorText.text = text;
        }

        /// <summary>
        /// The selection hooks are left empty. The panel marks the current colour by changing the
        /// label's colour instead.
        /// </summary>
        protected override void OnSelect()
        {
        }

        protected override void OnUnselect()
        {
        }
    }
}
