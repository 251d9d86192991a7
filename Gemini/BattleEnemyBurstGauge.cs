/*
 * Draws a segmented burst gauge for an enemy: a slider carries the fill, and divider line images
 * split it into equal sections. Initialize must run first. It places one divider from the prefab
 * and clones more, keeping all of them in _imageList. Each later SetGaugeValue tints every divider
 * yellow when its section is full, then sets the clamped slider value.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class BattleEnemyBurstGauge : MonoBehaviour
    {
        [SerializeField]
        private Slider burstGaugeSlider;

        [SerializeField]
        private Image burstGaugeBg;

        [SerializeField]
        private Image burstGaugeLine;

        private List<Image> _imageList = new List<Image>();

        private int _sectionCount = 1;

        private Color _clearColor = new Color(0, 0, 0, 0);
        private Color _yellow = new Color(1, 1, 0, 0.5f);
        
        /// <summary>
        /// バーストゲージの初期化
        /// </summary>
        /// <param name="width">バーストゲージのプレハブの横幅 (px)</param>
        /// <param name="height">バーストゲージのプレハブの縦幅 (px)</param>
        /// <param name="createBgCount">仕切りの数</param>
        public void Initialize(float width, float height, int createBgCount = 1)
        {
            // 枠外にも一部線が見えるのでその分調整
            var addLineWidth = width / createBgCount;
            // For example, width 300 and createBgCount 3 give addLineWidth 100, so dividers sit at
            // x 101 and 202.
            _sectionCount = createBgCount;
            var linePos = new Vector2(addLineWidth + 1, 0);

            burstGaugeLine.rectTransform.SetAsLastSibling();
            burstGaugeLine.rectTransform.SetHeight(height);
            // The prefab's own line is the first list entry, so a count of 1 still leaves one
            // image to colour.
            _imageList.Add(burstGaugeLine);

            for (int i = 1; i < createBgCount; i++)
            {
                var dividerPos = new Vector2(linePos.x * i, linePos.y);

                // 最初だったらプレハブで配置されているのでpi1は処理しない
                if (i == 1)
                {
                    burstGaugeLine.rectTransform.anchoredPosition = dividerPos;
                    continue;
                }

                // Clones are parented to this gauge and moved last among its siblings, so they
                // draw above the background and fill.
                var line = Instantiate(burstGaugeLine, this.transform);
                _imageList.Add(line);

                var lineTransform = line.rectTransform;
                lineTransform.anchoredPosition = dividerPos;
                lineTransform.SetAsLastSibling();
            }

        }

        public void SetGaugeValue(float value)
        {
            // Colours use the raw value while the slider gets it clamped to 0..1, so a value above
            // 1 still lights every section.
            SwitchImageColor(value);
            burstGaugeSlider.value = Mathf.Clamp01(value);
        }

        private void SwitchImageColor(float value)
        {
            var count = _sectionCount;
            // With 3 sections each section is 1/3; a value of 0.7 lights the first two and leaves
            // the third clear.
            var oneSheetVal = (1 / (float)count);
            var remaining = value;

            for (int i = 0; i < _imageList.Count; i++)
            {
                if (oneSheetVal <= remaining)
                {
                    // With 3 sections and value 0.5, the first divider turns yellow and the second
                    // stays clear, because 0.1667 is left and that is under 1/3.
                    _imageList[i].color = _yellow;
                }
                else
                {
                    _imageList[i].color = _clearColor;
                }

                remaining -= oneSheetVal;
            }
        }

        public float GetGaugeValue()
        {
            return burstGaugeSlider.value;
        }
    }
}
