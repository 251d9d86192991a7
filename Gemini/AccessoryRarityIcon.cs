/*
 * Holds the frame, back, accessory image and the two text references of one accessory rarity icon,
 * which AccessoryRarityIconSet.SetIcon fills in.
 */
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.Define;


namespace Gemini
{
    public class AccessoryRarityIcon : MonoBehaviour
    {
        public Image frameImage;
        public Image backImage;
        public Image accessoryIcon;
        public Text valueLabel;
        public Text value;
    }
}
