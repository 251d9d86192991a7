/*
 * Unity coroutine helpers. Move drives a value along a curve over time, calling set with curve(t /
 * time) once per frame and advancing t by whatever timer returns. When it finishes normally it
 * sets curve(1), so the end value is exact even if t overshoots. Await yields a WaitUntil that
 * resolves when the tasks end or the token is cancelled.
 */
namespace Gemini
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using System.Threading;
    using System.Threading.Tasks; 
    using System.Linq;

    using GeServerAgent.Utility;

    public static class CoroutineUtil
    {
        public static IEnumerator Move<T>(Action<T> set, CurveUtil.Curve<T> curve, float time, Func<float> timer, CancellationToken? token = null)
        {
            var t = 0f;
            while (t < time)
            {
                try
                {
                    // Cancellation ends the coroutine without the final set(curve(1)), leaving the
                    // last value it reached.
                    if (token.HasValue)
                    {
                        if (token.Value.IsCancellationRequested)
                        {
                            yield break;
                        }
                    }
                    set(curve(t / time));
                }
                catch (Exception e)
                {
                    GeLogger.Error(e);
                    yield break;
                }
                // This yield sits outside the try because C# does not allow yield return inside a
                // try block that has a catch clause. Since t grows only after the yield, the first
                // frame always sets curve(0).
                yield return null;
                t += timer();
            }
            set(curve(1));
        }

        /// <summary>
        /// Works like Move but without the exception logging. After the final set it yields
        /// returnValue as the last element, so a caller driving the enumerator can read it as
        /// Current. Cancellation skips it.
        /// </summary>
        public static IEnumerator Move<R, T>(R returnValue, Action<T> set, CurveUtil.Curve<T> curve, float time, Func<float> timer, CancellationToken? token = null)
        {
            var t = 0f;
            while (t < time)
            {
                if (token.HasValue)
                {
                    if (token.Value.IsCancellationRequested)
                    {
                        yield break;
                    }
                }
                set(curve(t / time));
                yield return null;
                t += timer();
            }
            set(curve(1));
            yield return returnValue;
        }

        public static IEnumerator Await(Task task, CancellationToken? token = null)
        {
            // Cancellation only ends the wait; the task itself keeps running.
            yield return new WaitUntil(() => task.IsCompleted || task.IsCanceled || task.IsFaulted || token != null && token.Value.IsCancellationRequested);
        }

        public static IEnumerator Await(IEnumerable<Task> tasks, CancellationToken? token = null)
        {
            // The condition is rechecked every frame. A cancelled token satisfies the check for
            // every task, and an empty sequence resolves at once.
            yield return new WaitUntil(() => tasks.All(task => task.IsCompleted || task.IsCanceled || task.IsFaulted || token != null && token.Value.IsCancellationRequested));
        }

        public static IEnumerator Await(Func<Task> f, CancellationToken? token = null)
        {
            // This method contains no yield, so it is not an iterator: f runs as soon as Await is
            // called, not when the coroutine first steps.
            return Await(f(), token);
        }
    }
}
