/*
 * Extension methods for a UI Text: setting and animating alpha, with an optional cancellation
 * token passed to CoroutineUtil.Move, and cutting text that overflows its rect vertically down to
 * a prefix followed by a suffix.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Threading;
using static Gemini.CurveUtil;

namespace Gemini
{
    public static class TextExtensions
    {
        public static void SetAlpha(this Text text, float a)
        {
            Color color = text.color;
            color.a = a;
            text.color = color;
        }

        public static IEnumerator Fade(this Text obj, Curve<float> curve, float time, TimeNode timeNode, 
            CancellationToken? token = null)
        {
            return CoroutineUtil.Move(a => obj.SetAlpha(a), curve, time, () => timeNode.Delta, token);
        }

        public static IEnumerator FadeTo(this Text obj, float to, float time, TimeNode timeNode, 
            CancellationToken? token = null)
        {
            // The start alpha is read when FadeTo is called.
            return obj.Fade(CurveUtil.MakeLine(obj.color.a, to), time, timeNode, token);
        }

        public static void OmitOverflow(this Text obj, string omitEnd = "...")
        {
            // Only vertical overflow is checked: text whose preferred height fits the rect is left
            // as it is.
            if (string.IsNullOrEmpty(obj.text) || obj.preferredHeight <= obj.rectTransform.rect.height)
            {
                return;
            }
            // Trailing whitespace is removed first. It stays removed even when the text then fits
            // and the method returns.
            obj.text = obj.text.TrimEnd(new char[] { ' ', '\r', '\n', '\t' });
            if (string.IsNullOrEmpty(obj.text) || obj.preferredHeight <= obj.rectTransform.rect.height)
            {
                return;
            }
            string remainingText = obj.text;
            // Drops one character per pass and appends omitEnd, checking the layout height each
            // time. If nothing fits, the loop ends with only omitEnd left.
            while (remainingText.Length > 0)
            {
                remainingText = remainingText.Substring(0, remainingText.Length - 1);
                obj.text = remainingText + omitEnd;
                if (obj.preferredHeight <= obj.rectTransform.rect.height)
                {
                    break;
                }
            }
        }
    }
}
