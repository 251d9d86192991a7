/*
 * Icon that shows a serial code's text and a banner sprite; its OnSelect and OnUnselect overrides
 * are empty, so selection changes nothing in this class.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.SerialCode;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class SerialCodeBannerIcon: IconBase
    {
        [SerializeField] private Text text;
        [SerializeField] private Image bannerImage;

        public void SetSerialCode(SerialCodeEntity code)
        {
            text.text = code.SerialCodeText;
        }

        public void SetBannerImage(Sprite imageSprite)
        {
            bannerImage.sprite = imageSprite;
        }

        protected override void OnSelect()
        {
        }

        protected override void OnUnselect()
        {
        }
        
        
    }
    
    
}
