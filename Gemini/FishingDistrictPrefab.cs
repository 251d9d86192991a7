/*
 * Holds references to one fishing zone entry's name label, its district button and two info
 * buttons, and exposes the buttons read-only so other code can attach handlers. SetDistrictName
 * keeps the given zone id in a private field and writes the name into the label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// 釣りダイアログ
    /// 釣り場部分
    /// </summary>
    public class FishingDistrictPrefab : MonoBehaviour
    {
        [SerializeField]
        private Text districtName = default;

        [SerializeField]
        private Button districtButton = default;

        [SerializeField]
        private Button infoOffButton = default;

        [SerializeField]
        private Button infoOnButton = default;

        private int id = default;

        public Button DistrictButton => districtButton;
        public Button InfoOffButton => infoOffButton;
        public Button InfoOnButton => infoOnButton;

        public void SetDistrictName(int id, string name)
        {
            this.id = id;
            districtName.text = name;
        }
    }
}
