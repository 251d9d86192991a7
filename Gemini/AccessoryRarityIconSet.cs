/*
 * Maps accessory rarities to frame and back sprites kept in an asset, and builds or fills
 * AccessoryRarityIcon instances with them. MakeIcon instantiates the prefab under a parent, fills
 * it through SetIcon and scales it to a requested width. SetIcon can also refresh an icon that
 * already exists.
 */
using UnityEngine;
using GeServerAgent.Model.Entity.Define;


namespace Gemini
{

    [CreateAssetMenu(menuName = "Gemini/AccessoryRarityIconSet")]
    public class AccessoryRarityIconSet : ScriptableObject
    {
        [SerializeField]
        Sprite URPlusFrame;

        [SerializeField]
        Sprite URFrame;

        [SerializeField]
        Sprite SSRPlusFrame;

        [SerializeField]
        Sprite SSRFrame;

        [SerializeField]
        Sprite SRFrame;

        [SerializeField]
        Sprite RFrame;

        [SerializeField]
        Sprite URBack;

        [SerializeField]
        Sprite SSRBack;

        [SerializeField]
        Sprite SRBack;

        [SerializeField]
        Sprite RBack;

        [SerializeField]
        AccessoryRarityIcon AccessoryRarityIconPrefab;

        public Sprite GetFrame(Rarity rarity)
        {
            switch (rarity)
            {
                // N shares the R sprite. Any rarity not listed returns null, and SetIcon then
                // hides that image.
                case Rarity.N:
                case Rarity.R:
                    return RFrame;
                case Rarity.SR:
                    return SRFrame;
                case Rarity.SSR:
                    return SSRFrame;
                case Rarity.UR:
                    return URFrame;
                default:
                    return null;
            }
        }


        public Sprite GetBack(Rarity rarity)
        {
            switch (rarity)
            {
                // Follows the same mapping as GetFrame, so the back and the frame always come from
                // the same rarity group.
                case Rarity.N:
                case Rarity.R:
                    return RBack;
                case Rarity.SR:
                    return SRBack;
                case Rarity.SSR:
                    return SSRBack;
                case Rarity.UR:
                    return URBack;
                default:
                    return null;
            }
        }

        public AccessoryRarityIcon MakeIcon(Transform parent, Sprite accessory, Rarity rarity, string valueLabel, int value, float size)
        {
            var icon = GameObject.Instantiate(AccessoryRarityIconPrefab, parent);
            SetIcon(icon, accessory, rarity, valueLabel, value);
            // Scale is the requested size over the prefab's width, so size 80 on a 160-wide prefab
            // gives 0.5.
            var originalSize = AccessoryRarityIconPrefab.GetComponent<RectTransform>().rect.width;
            icon.GetComponent<RectTransform>().SetLocalScale(size / originalSize);
            return icon;
        }

        public void SetIcon(AccessoryRarityIcon icon, Sprite accessory, Rarity rarity, string valueLabel, int value)
        {
            icon.backImage.sprite = GetBack(rarity);
            icon.frameImage.sprite = GetFrame(rarity);
            // An image whose rarity has no sprite is deactivated rather than drawn with an empty
            // sprite.
            icon.backImage.gameObject.SetActive(icon.backImage.sprite != null);
            icon.frameImage.gameObject.SetActive(icon.frameImage.sprite != null);
            icon.accessoryIcon.sprite = accessory;
            icon.valueLabel.text = valueLabel;
            // The number is written as plain text with no formatting, so 1200 shows as 1200.
            icon.value.text = value.ToString();
        }
    }


}
