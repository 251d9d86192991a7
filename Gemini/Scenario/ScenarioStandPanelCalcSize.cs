/*
 * Scales a stand panel by the scenario stand-position ratios and repositions it. It does this on
 * Start and on every window resize, always from the anchored position recorded the first time it
 * runs.
 */
using System;
using Gemini.Config;
using Gemini.Resource;
using UniRx;
using UnityEngine;

namespace Gemini.Scenario
{
    /// <summary>
    /// スタンドパネルの大きさ
    /// Androidのみ
    /// </summary>
    public class ScenarioStandPanelCalcSize : MonoBehaviour
    {
        private static Vector3 baseScale = new Vector3(1.0f, 1.0f, 1.0f);
        private bool isSetting = false;
        private RectTransform rectTransform;
        
        /// <summary>
        /// This value is always written to local Y before the anchored position is read.
        /// </summary>
        private const float AndroidPostionY = 55f;

        void Start()
        {
            SingletonMonoBehaviour<WindowResizeManager>.Instance.OnResizeWindow.Subscribe(_ =>
            {
                SetScale();
            }).AddTo(this);

            SetScale();
        }

        private void SetScale()
        {
            this.transform.localPosition = new Vector3(this.transform.localPosition.x, AndroidPostionY, this.transform.localPosition.z);
            // savePos is captured only once, after Y has been set to 55, so later resizes scale
            // from that first value and not from their own previous result.
            if (isSetting == false)
            {
                isSetting = true;
                this.rectTransform = this.transform as RectTransform;
                this.savePos = this.rectTransform.anchoredPosition;
            }

            var scale = baseScale;
            scale.x *= ScenarioConfig.RatioStandPositionX;
            scale.y *= ScenarioConfig.RatioStandPositionY;
            this.transform.localScale = scale;

            var vector = this.savePos;
            vector.x *= ScenarioConfig.RatioStandPositionX;
            vector.y *= ScenarioConfig.RatioStandPositionY;

            // This cancels the ratio just applied to Y. For example, with a ratio of 1.5, y × 1.5
            // × 0.7 / 1.5 = 0.7y, so Y ends at 0.7 of the saved value whatever the ratio.
            vector.y *= 0.7f / ScenarioConfig.RatioStandPositionY; // スケーリングの逆数をかける
            this.rectTransform.anchoredPosition = vector;
        }

        /// <summary>
        /// Holds zero until SetScale first runs.
        /// </summary>
        private Vector2 savePos = new Vector2(0,0);
    }
}
