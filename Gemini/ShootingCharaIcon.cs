/*
 * Switches a character icon among three looks. Active shows the frame, resting hides it, and
 * defeated shows the frame with a dimmed icon and the revive gauge. SetFrameAmount fills the
 * gauge, for example to show revive progress.
 */
using UnityEngine;
using Gemini.Resource;
using UnityEngine.UI;

namespace Gemini
{
    public class ShootingCharaIcon : MonoBehaviour
    {
        [SerializeField]
        private Image unitIconImage = null;
        [SerializeField]
        private Image unitUsingFrame = null;
        [SerializeField]
        private CanvasGroup iconCanvas = null;        
        [SerializeField]
        private Image rebornIconBackImage = null;
        [SerializeField]
        private Image rebornIconGauge = null;

        /// <summary>キャラアイコンを使用中の状態にする</summary>
        public void SetActiveIcon()
        {
            this.unitUsingFrame.gameObject.SetActive(true);
            // Color takes 0–1 floats, so 255 in every channel is at or above full and the icon
            // draws untinted and opaque.
            this.unitIconImage.color = new Color(255,255,255,255);
            this.rebornIconGauge.gameObject.SetActive(false);
            this.rebornIconBackImage.gameObject.SetActive(false);
        }

        /// <summary>キャラアイコンを待機中状態にする</summary>
        public void SetRestIcon()
        {
            this.unitUsingFrame.gameObject.SetActive(false);
            this.unitIconImage.color = new Color(255,255,255,255);
            this.rebornIconGauge.gameObject.SetActive(false);
            this.rebornIconBackImage.gameObject.SetActive(false);
        }

        /// <summary>キャラアイコンを撃沈状態にする</summary>
        public void SetUnAliveIcon()
        {
            this.unitUsingFrame.gameObject.SetActive(true);
            // Color32 uses 0–255 bytes, so 110 becomes about 0.43, darkening the icon and making
            // it partly transparent.
            this.unitIconImage.color = new Color32(110,110,110,110);
            this.rebornIconBackImage.gameObject.SetActive(true);
            this.rebornIconGauge.gameObject.SetActive(true);
        }

        public void SetFrameAmount(float amount)
        {
            // Image clamps fillAmount to the 0–1 range.
            this.rebornIconGauge.fillAmount = amount;
        }
    }
}
