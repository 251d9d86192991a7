/*
 * Applies one alpha value to a Text and to its Outline together, so the label and its outline fade
 * as one; the fade manager calls it each frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{

    /// <summary>
    /// ExpeditionFadeTimeManagerからTimerの経過に応じて呼ばれる。
    /// </summary>
    public class ExpeditionInfo : MonoBehaviour
    {
        [SerializeField] private Text _text = default;
        [SerializeField] private Outline _textLine = default;
        /// <summary>
        /// タイマーから受け取ったAlpha値を表示に反映させる
        /// </summary>
        /// <param name="alphaValue"></param>
        public void UpdateAnimation(float alphaValue)
        {
            SetAlpha(alphaValue);
        }

        /// <summary>
        /// アニメーションのためのAlpha値をセットする
        /// </summary>
        /// <param name="alpha"></param>
        private void SetAlpha(float alpha)
        {
            // Color is a struct, so it is copied, its alpha changed and assigned back; RGB stays
            // as it was.
            var color = _text.color;
            color.a = alpha;
            _text.color = color;

            var effectColor = _textLine.effectColor;
            effectColor.a = alpha;
            _textLine.effectColor = effectColor;
        }
    }
}
