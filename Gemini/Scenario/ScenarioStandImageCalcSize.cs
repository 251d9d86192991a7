/*
 * Sizes a stand image to its sprite's native size divided by the scenario stand-position ratios.
 * It does this on Start and again on every window resize, and after each resize it invokes CalcPos
 * so the owner can reposition the image.
 */
using System;
using Gemini.Config;
using Gemini.Resource;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Scenario
{
    public class ScenarioStandImageCalcSize : MonoBehaviour
    {
        public Action CalcPos {get; set;}

        private Image image;
        private RectTransform rectTransform;

        void Start()
        {
            // AddTo ends the subscription when this component is destroyed.
            SingletonMonoBehaviour<WindowResizeManager>.Instance.OnResizeWindow.Subscribe(_ =>
            {
                SetNativeSize();
                CalcPos?.Invoke();
            }).AddTo(this);

            SetNativeSize();
        }

        /// <summary>
        /// The Image is looked up lazily and reused. Without an Image component nothing is resized.
        /// </summary>
        private void SetNativeSize()
        {
            if (this.image == null)
            {
                this.image = this.GetComponent<Image>();
            }
            if (this.image != null)
            {
                this.rectTransform = this.image.rectTransform;
            }

            if (this.rectTransform != null)
            {
                this.image.SetNativeSize();
                var size = this.rectTransform.sizeDelta;
                // For example, a native width of 300 with RatioStandPositionX = 1.5 gives a
                // sizeDelta x of 200.
                size.x /= ScenarioConfig.RatioStandPositionX;
                size.y /= ScenarioConfig.RatioStandPositionY;
                this.rectTransform.sizeDelta = size;
            }  
        }
    }
}
