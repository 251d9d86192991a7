/*
 * Coroutine helpers that animate a CanvasGroup's alpha along a curve over a given time, advancing
 * by the TimeNode's Delta each step through CoroutineUtil.Move. Both FadeTo overloads stop at once
 * for a null group and otherwise yield to Fade with a curve from the current alpha to the target.
 */
using System.Collections;

using UnityEngine;

using GeServerAgent.Utility;

namespace Gemini
{
    public static class CanvasGroupExtensions
    {
        public static IEnumerator Fade(this CanvasGroup canvasGroup, CurveUtil.Curve<float> curve, float time, TimeNode timeNode)
            => CoroutineUtil.Move(alpha =>
                {
                    // Checked on every step because the group may be destroyed while the fade is
                    // still running.
                    if (null != canvasGroup)
                    {
                        canvasGroup.alpha = alpha;
                    }
                }, curve, time, () => timeNode.Delta);

        public static IEnumerator FadeTo(this CanvasGroup canvasGroup, float to, float time, TimeNode timeNode)
        {
            if (null == canvasGroup)
            {
                yield break;
            }

            yield return Fade(canvasGroup, CurveUtil.MakeLine(canvasGroup?.alpha ?? 0, to), time, timeNode);
        }

        public static IEnumerator FadeTo(this CanvasGroup canvasGroup, float to, CurveUtil.Curve<float> easing, float time, TimeNode timeNode)
        {
            if (null == canvasGroup)
            {
                yield break;
            }

            yield return Fade(canvasGroup, s => CurveUtil.Line(canvasGroup?.alpha ?? 0, to, easing(s)), time, timeNode);
        }
    }
}
