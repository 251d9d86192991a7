/*
 * Extension methods that drive Spine skeleton playback speed and color from a TimeNode.
 * AttachTimer copies the node's total scale into timeScale on every update. FadeTo keeps the
 * current RGB, changes only alpha, and hands the work to TintTo, which animates color through
 * CoroutineUtil.Move. These fade and tint methods are iterators, so their null checks and
 * start-color reads happen when the coroutine first runs, not when it is created.
 */
using UnityEngine;
using Spine;
using Spine.Unity;
using System.Collections;
using System.Threading;
using UniRx;
using UniRx.Triggers;
using static Gemini.CurveUtil;

namespace Gemini
{
    public static class SpineExtensions
    {
        public static void AttachTimer(this SkeletonAnimation anim, TimeNode timeNode)
        {
            if (null == anim)
            {
                return;
            }
            // timeScale is set on each update, so changes to the node's scale take effect the next
            // frame.
            anim.UpdateAsObservable().Subscribe(_ => anim.timeScale = timeNode.TotalScale);
        }

        public static IEnumerator FadeTo(this Skeleton sk, float to, float time, TimeNode timeNode, CancellationToken? token = null)
        {
            if (null == sk)
            {
                yield break;
            }
            Color color = sk.GetColor();
            color.a = to;
            // Yielding the TintTo enumerator leaves the fade itself to TintTo.
            yield return sk.TintTo(color, time, timeNode, token);
        }

        public static IEnumerator TintTo(this Skeleton sk, Color to, float time, TimeNode timeNode, CancellationToken? token = null)
        {
            if (null == sk)
            {
                yield break;
            }
            Color from = sk.GetColor();
            // from is read on the first step of the coroutine. The token is passed through to
            // CoroutineUtil.Move; the SkeletonGraphic overloads take none.
            yield return CoroutineUtil.Move(c => sk.SetColor(c), s => Color.Lerp(from, to, s), time, () => timeNode.Delta, token);
        }

        public static IEnumerator FadeTo(this SkeletonGraphic anim, float to, float time, TimeNode timeNode)
        {
            if (null == anim)
            {
                yield break;
            }
            Color color = anim.color;
            color.a = to;
            yield return anim.TintTo(color, time, timeNode);
        }

        public static IEnumerator TintTo(this SkeletonGraphic anim, Color to, float time, TimeNode timeNode)
        {
            if (null == anim)
            {
                yield break;
            }
            Color from = anim.color;
            yield return CoroutineUtil.Move(c => anim.color = c, s => Color.Lerp(from, to, s), time, () => timeNode.Delta);
        }
    }
}
