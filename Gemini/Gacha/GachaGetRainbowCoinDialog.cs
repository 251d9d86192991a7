/*
 * Builds a dialog that reports rainbow platinum rare coins obtained. It fills the title and the
 * medal-count description from GachaLabelConfig and assembles the coin icon from background,
 * sprite and frame images of the rainbow rarity. Creation goes through the static Instantiate,
 * which stores the count before binding.
 */
using Gemini.Config;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Gacha
{
    public class GachaGetRainbowCoinDialog : MonoBehaviour
    {
        [SerializeField]
        private Text titleText;
        [SerializeField]
        private Text descriptionText;
        [SerializeField]
        private Button closeButton;
        [SerializeField]
        private GameObject iconRoot;
        [SerializeField]
        private Image rainbowRareCoinBg;
        [SerializeField]
        private Image rainbowRareCoinIcon;
        [SerializeField]
        private Image rainbowRareCoinFrame;

        private RareCoinType rareCoin = RareCoinType.RainbowPlatinum;

        public System.Action OnClickClose { get; set; }

        int medalCnt;

        private void Bind()
        {
            titleText.text = GachaLabelConfig.GetRainbowCoinDialogTitle();
            descriptionText.text = GachaLabelConfig.GetRainbowCoinDialogDescription(medalCnt);
            this.rainbowRareCoinBg.sprite = ItemUtil.GetBack(Rarity.RainbowRare);
            this.rainbowRareCoinIcon.sprite = ItemUtil.GetSpriteAtlas(ItemType.RareCoin).GetSprite(GeServerAgent.Model.Config.ItemConfig.ItemSpriteName.RareCoinMap[RareCoinType.RainbowPlatinum]);
            this.rainbowRareCoinFrame.sprite = ItemUtil.GetFrame(Rarity.RainbowRare);
            iconRoot.SetActive(true);

            // Close presses only forward to OnClickClose, so the owner decides what closing does.
            closeButton.OnClick(_ =>
            {
                OnClickClose?.Invoke();
            });
        }

        /// <summary>
        /// Sets medalCnt before Bind because Bind reads it for the description text; Bind is called
        /// only from here, so creating the prefab any other way leaves the texts, icon and close
        /// button unset.
        /// </summary>
        public static GachaGetRainbowCoinDialog Instantiate(GachaGetRainbowCoinDialog prefab, Transform parent, int medalCnt)
        {
            GachaGetRainbowCoinDialog g = Instantiate(prefab, parent);
            g.medalCnt = medalCnt;
            g.Bind();
            return g;
        }
    }
}
