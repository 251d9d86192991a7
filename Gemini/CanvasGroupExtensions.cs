using System.Collections;

using UnityEngine;

using GeServerAgent.Utility;

namespace Gemini
{
    /// <summary>
    /// Fade helpers for a CanvasGroup, stepped by the given TimeNode's delta instead of Unity's
    /// frame time.
    /// </summary>
    public static class CanvasGroupExtensions
    {
        public static IEnumerator Fade(this CanvasGroup obj, CurveUtil.Curve<float> curve, float time, TimeNode timeNode)
            => CoroutineUtil.Move(a =>
                {
                    // Unity's null check also catches a CanvasGroup destroyed while the fade is
                    // still running, so the step is skipped instead of throwing.
                    if (null != obj)
                    {
                        obj.alpha = a;
                    }
                }, curve, time, () => timeNode.Delta);

        public static IEnumerator FadeTo(this CanvasGroup obj, float to, float time, TimeNode timeNode)
        {
            if (null == obj)
            {
                yield break;
            }

            // Because this is an iterator, the start alpha is read when the coroutine first runs,
            // not when FadeTo is called.
            yield return Fade(obj, CurveUtil.MakeLine(obj?.alpha ?? 0, to), time, timeNode);
        }

        public static IEnumerator FadeTo(this CanvasGroup obj, float to, CurveUtil.Curve<float> easing, float time, TimeNode timeNode)
        {
            if (null == obj)
            {
                yield break;
            }

            // The start alpha is re-read on every step, so each step eases from the current alpha
            // toward the target rather than from the alpha the fade began with.
            yield return Fade(obj, s => CurveUtil.Line(obj?.alpha ?? 0, to, easing(s)), time, timeNode);
        }
    }
}
