/*
 * Builds chainable tweens for UI elements as UniRx observables that pass an IAnimation adapter
 * from step to step. A factory such as Anim wraps a RectTransform, Graphic, Image, Text,
 * CanvasGroup or a GameObject's images and texts in an adapter and emits it once. Each public step
 * takes that stream and starts its tween through SelectMany when the preceding step emits. Every
 * tween goes through the private Move, which reads the element's current value only at that moment
 * and then drives a coroutine by the timer's Delta. WhenAll forks one adapter into branches that
 * run side by side and rejoins them when all have completed.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.UI.Anim
{
    // 移動アニメーション
    public static class UIAnimationExtensions
    {
        #region Animation Implementations
        /// <summary>
        /// Used wherever a step's timer argument is left null.
        /// </summary>
        private static TimeNode DefaultTimer => TimeNode.UI;

        /// <summary>
        /// Wraps an adapter already in hand back into a one-value stream; WhenAll uses it to give
        /// each parallel branch its own fresh source.
        /// </summary>
        public static IObservable<IAnimation> Anim(this IAnimation anim)
        {
            return Observable.Return<IAnimation>(anim);
        }

        // <summary>
        // 複数のクエリを並行して駆け抜ける
        // </summary>
        public static IObservable<IAnimation> WhenAll(
            this IObservable<IAnimation> ob,
            params Func<IObservable<IAnimation>, IObservable<IAnimation>>[] sources)
        {
            // For each adapter from ob, every branch function gets a new one-value stream of that
            // adapter. UniRx's WhenAll waits until all branches complete, and the result selector
            // drops their results and passes the original adapter on. For example, XformTo's three
            // 0.5 s branches finish together, and only then does the following step begin.
            return ob.SelectMany(a => sources.Select(s => s(a.Anim())).WhenAll(), (a, b) => a);
        }

        /// <summary>
        /// The easing curve reshapes progress before makeCurve's curve maps it to a value, and
        /// setter receives each value. makeCurve() is evaluated when Move itself runs. Every caller
        /// runs Move inside a SelectMany lambda, so the start value is read only after the previous
        /// step has emitted, not when the chain is built.
        /// </summary>
        private static IObservable<IAnimation> Move<T>(
            IAnimation anim,
            Action<T> setter,
            Func<CurveUtil.Curve<T>> makeCurve,
            float time,
            CurveUtil.Easing easing,
            TimeNode timer)
        {
            // Null falls back to the shared UI timer, so every public step may leave timer unset.
            timer = timer ?? DefaultTimer;
            CurveUtil.Curve<float> e = CurveUtil.MakeEasing(easing);
            // The lambda reads timer.Delta on each coroutine step instead of capturing one value,
            // so the tween follows the timer as it runs.
            return Observable.Return(makeCurve())
                .SelectMany(curve =>
                    Observable.FromCoroutineValue<IAnimation>(() =>
                        CoroutineUtil.Move<IAnimation, T>(
                            anim,
                            a => setter(a),
                            t => curve(e(t)),
                            time,
                            () => timer.Delta), true));
        }

        /// <summary>
        /// getter and goal both run inside makeCurve, so goal sees the live start value: FadeTo
        /// ignores it, while relative steps add to it. LerpUnclamped lets an easing output outside
        /// 0..1 overshoot the range instead of being clipped.
        /// </summary>
        private static IObservable<IAnimation> Lerp(
            IAnimation anim,
            Action<float> setter,
            Func<float> getter,
            Func<float, float> goal,
            float time,
            CurveUtil.Easing easing,
            TimeNode timer)
        {
            return Move(anim, setter, () =>
            {
                float from = getter();
                float to = goal(from);
                return t => Mathf.LerpUnclamped(from, to, t);
            }, time, easing, timer);
        }

        /// <summary>
        /// Same pattern as the float overload, for Vector2 positions and scales.
        /// </summary>
        private static IObservable<IAnimation> Lerp(
            IAnimation anim,
            Action<Vector2> setter,
            Func<Vector2> getter,
            Func<Vector2, Vector2> goal,
            float time,
            CurveUtil.Easing easing,
            TimeNode timer)
        {
            return Move(anim, setter, () =>
            {
                Vector2 from = getter();
                Vector2 to = goal(from);
                return t => Vector2.LerpUnclamped(from, to, t);
            }, time, easing, timer);
        }
        
        /// <summary>
        /// Same pattern as the float overload, for Vector3.
        /// </summary>
        private static IObservable<IAnimation> Lerp(
            IAnimation anim,
            Action<Vector3> setter,
            Func<Vector3> getter,
            Func<Vector3, Vector3> goal,
            float time,
            CurveUtil.Easing easing,
            TimeNode timer)
        {
            return Move(anim, setter, () =>
            {
                Vector3 from = getter();
                Vector3 to = goal(from);
                return t => Vector3.LerpUnclamped(from, to, t);
            }, time, easing, timer);
        }

        /// <summary>
        /// Same pattern for rotations; RotateTo and Rotate go through this overload.
        /// </summary>
        private static IObservable<IAnimation> Lerp(
            IAnimation anim,
            Action<Quaternion> setter,
            Func<Quaternion> getter,
            Func<Quaternion, Quaternion> goal,
            float time,
            CurveUtil.Easing easing,
            TimeNode timer)
        {
            return Move(anim, setter, () =>
                {
                    Quaternion from = getter();
                    Quaternion to = goal(from);
                    return t => Quaternion.LerpUnclamped(from, to, t);
                }, time, easing, timer);
        }

        /// <summary>
        /// Same pattern for colors; every channel, alpha included, is interpolated.
        /// </summary>
        private static IObservable<IAnimation> Lerp(
            IAnimation anim,
            Action<Color> setter,
            Func<Color> getter,
            Func<Color, Color> goal,
            float time,
            CurveUtil.Easing easing,
            TimeNode timer)
        {
            return Move(anim, setter, () =>
            {
                Color from = getter();
                Color to = goal(from);
                return t => Color.LerpUnclamped(from, to, t);
            }, time, easing, timer);
        }
        #endregion

        // <summary>
        // アニメーション
        // </summary>
        public static IObservable<IAnimation> MoveValue<T>(
            this IObservable<IAnimation> ob,
            Action<T> setter,
            Func<CurveUtil.Curve<T>> makeCurve,
            float time,
            CurveUtil.Easing easing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            // Exposes the generic core for arbitrary values. makeCurve runs per adapter when the
            // preceding step emits, so it can read the element's state at that moment.
            return ob.SelectMany(anim => Move(anim, setter, makeCurve, time, easing, timer));
        }

        // <summary>
        // フェード
        // </summary>
        public static IObservable<IAnimation> FadeTo(
            this IObservable<IAnimation> ob,
            float to,
            float time,
            CurveUtil.Easing easing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            // The goal ignores the start value. If the subscription is disposed before the fade
            // completes, DoOnCancel snaps alpha to the target so the element is not left
            // part-faded. The snap is skipped when rectTransform compares equal to null, which
            // under Unity's overloaded equality includes a destroyed component.
            return ob.SelectMany(anim => 
                Lerp(anim, a => anim.alpha = a, () => anim.alpha, from => to, time, easing, timer)
                .DoOnCancel(() =>
                {
                    if (anim.rectTransform != null)
                    {
                        anim.alpha = to;
                    }
                }));
        }

        // <summary>
        // 色変化
        // </summary>
        public static IObservable<IAnimation> TintTo(
            this IObservable<IAnimation> ob,
            Color to,
            float time,
            CurveUtil.Easing easing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            // Alpha is part of the target color, so tinting to Color.white also restores full
            // opacity. On a RectTransform-only adapter the writes are dropped.
            return ob.SelectMany(anim => Lerp(anim, c => anim.color = c, () => anim.color, from => to, time, easing, timer));
        }

        // <summary>
        // 座標移動
        // </summary>
        public static IObservable<IAnimation> MoveTo(
            this IObservable<IAnimation> ob,
            Vector2 to,
            float time,
            CurveUtil.Easing easing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            // Absolute target; the current anchoredPosition only serves as the start of the lerp.
            return ob.SelectMany(anim => Lerp(anim, p => anim.rectTransform.anchoredPosition = p, () => anim.rectTransform.anchoredPosition, from => to, time, easing, timer));
        }

        // <summary>
        // 座標相対移動
        // </summary>
        public static IObservable<IAnimation> Move(
            this IObservable<IAnimation> ob,
            Vector2 delta,
            float time,
            CurveUtil.Easing easing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            // The target is the position read when the step begins, plus delta. For example,
            // (100,0) with delta (0,50) moves to (100,50). Successive Move steps therefore
            // accumulate.
            return ob.SelectMany(anim => Lerp(anim, p => anim.rectTransform.anchoredPosition = p, () => anim.rectTransform.anchoredPosition, from => from + delta, time, easing, timer));
        }

        // <summary>
        // 回転
        // </summary>
        public static IObservable<IAnimation> RotateTo(
            this IObservable<IAnimation> ob,
            float toDeg,
            float time,
            CurveUtil.Easing easing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            // The target is an absolute angle about Z, so any existing tilt about X or Y is
            // interpolated away.
            return ob.SelectMany(anim => Lerp(anim, q => anim.rectTransform.localRotation = q, () => anim.rectTransform.localRotation, from => Quaternion.AngleAxis(toDeg, Vector3.forward), time, easing, timer));
        }

        // <summary>
        // 相対回転
        // </summary>
        public static IObservable<IAnimation> Rotate(
            this IObservable<IAnimation> ob,
            float deltaDeg,
            float time,
            CurveUtil.Easing easing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            // Multiplying from on the right applies the delta in the element's local frame, about
            // its Z axis, on top of its current rotation.
            return ob.SelectMany(anim => Lerp(anim, q => anim.rectTransform.localRotation = q, () => anim.rectTransform.localRotation, from => from * Quaternion.AngleAxis(deltaDeg, Vector3.forward), time, easing, timer));
        }

        // <summary>
        // 倍率変更
        // </summary>
        public static IObservable<IAnimation> ScaleTo(
            this IObservable<IAnimation> ob,
            float to,
            float time,
            CurveUtil.Easing easing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            // Uniform scale; forwards to the Vector2 overload with the same value on both axes.
            return ob.ScaleTo(new Vector2(to, to), time, easing, timer);
        }
        public static IObservable<IAnimation> ScaleTo(
            this IObservable<IAnimation> ob,
            Vector2 to,
            float time,
            CurveUtil.Easing easing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            // Only x and y of localScale are read; writes go through the SetLocalScale helper.
            return ob.SelectMany(anim => Lerp(anim, s => anim.rectTransform.SetLocalScale(s), () => anim.rectTransform.localScale.XY(), from => to, time, easing, timer));
        }

        // <summary>
        // 相対倍率変更
        // </summary>
        public static IObservable<IAnimation> Scale(
            this IObservable<IAnimation> ob,
            float scale,
            float time,
            CurveUtil.Easing easing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            // Uniform relative scale; forwards to the Vector2 overload.
            return ob.Scale(new Vector2(scale, scale), time, easing, timer);
        }
        public static IObservable<IAnimation> Scale(
            this IObservable<IAnimation> ob,
            Vector2 scale,
            float time,
            CurveUtil.Easing easing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            return ob.SelectMany(anim =>
            {
                // This is the end value, computed when the adapter arrives. For example, local
                // (1,1) times scale (2,3) gives (2,3). A cancelled tween snaps to it so the
                // element still lands on its target.
                var defaultScale = Vector2.Scale(anim.rectTransform.localScale.XY(), scale);
                return Lerp(anim, s => anim.rectTransform.SetLocalScale(s), () => anim.rectTransform.localScale.XY(), from => Vector2.Scale(from, scale), time, easing, timer)
                    .DoOnCancel(() => anim.rectTransform?.SetLocalScale(defaultScale));
            });
        }

        // <summary>
        // 表示
        // </summary>
        public static IObservable<IAnimation> FadeIn(this IObservable<IAnimation> ob, float time, CurveUtil.Easing easing = CurveUtil.Easing.None, TimeNode timer = null)
        {
            // Fades to alpha 1 from whatever alpha the element has now.
            return ob.FadeTo(1, time, easing, timer);
        }

        // <summary>
        // 非表示
        // </summary>
        public static IObservable<IAnimation> FadeOut(this IObservable<IAnimation> ob, float time, CurveUtil.Easing easing = CurveUtil.Easing.None, TimeNode timer = null)
        {
            // Fades to alpha 0 from the current alpha.
            return ob.FadeTo(0, time, easing, timer);
        }

        // <summary>
        // 表示＆非表示
        // </summary>
        public static IObservable<IAnimation> FadeInOut(
            this IObservable<IAnimation> ob,
            float time,
            float fadeTime,
            CurveUtil.Easing fadeInEasing = CurveUtil.Easing.None,
            CurveUtil.Easing fadeOutEasing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            // Peaks at full opacity.
            return ob.FadeInOut(1, time, fadeTime, fadeInEasing, fadeOutEasing, timer);
        }
        public static IObservable<IAnimation> FadeInOut(
            this IObservable<IAnimation> ob,
            float alpha,
            float time,
            float fadeTime,
            CurveUtil.Easing fadeInEasing = CurveUtil.Easing.None,
            CurveUtil.Easing fadeOutEasing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            // Fades to alpha over fadeTime, holds for time − 2·fadeTime on the same timer, then
            // fades out. For example, time 3 and fadeTime 0.5 give 0.5 s in, 2 s hold and 0.5 s
            // out, 3 s in total.
            return ob.FadeTo(alpha, fadeTime, fadeInEasing, timer)
                .Delay(time - 2 * fadeTime, timer ?? DefaultTimer)
                .FadeOut(fadeTime, fadeOutEasing, timer);
        }

        // <summary>
        // 移動・回転・拡縮
        // </summary>
        public static IObservable<IAnimation> XformTo(
            this IObservable<IAnimation> ob,
            Vector2 to,
            float toDeg,
            Vector2 scaleTo,
            float time,
            CurveUtil.Easing easing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            // Runs three absolute tweens in parallel with one duration and easing; the following
            // step starts only after all three complete.
            return ob.WhenAll(
                a => a.MoveTo(to, time, easing, timer),
                a => a.RotateTo(toDeg, time, easing, timer),
                a => a.ScaleTo(scaleTo, time, easing, timer));
        }

        // <summary>
        // 相対移動・相対回転・相対拡縮
        // </summary>
        public static IObservable<IAnimation> Xform(
            this IObservable<IAnimation> ob,
            Vector2 delta,
            float deltaDeg,
            Vector2 scale,
            float time,
            CurveUtil.Easing easing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            // Relative counterpart of XformTo: each branch adds its delta to the value read when
            // it starts.
            return ob.WhenAll(
                a => a.Move(delta, time, easing, timer),
                a => a.Rotate(deltaDeg, time, easing, timer),
                a => a.Scale(scale, time, easing, timer));
        }

        #region Move
        // <summary>
        // 移動
        // </summary>
        public static IObservable<IAnimation> MoveIn(
            this IObservable<IAnimation> ob,
            Vector2 delta,
            float time,
            CurveUtil.Easing easing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            // Do shifts the element back by delta before the branches subscribe, so Move reads the
            // shifted position and carries it forward to where it began. For example, at (0,0)
            // with delta (100,0), it jumps to (-100,0) and slides to (0,0) while fading in.
            return ob.Do(a => a.rectTransform.anchoredPosition -= delta)
                .WhenAll(
                    a => a.FadeIn(time, easing, timer),
                    a => a.Move(delta, time, easing, timer));
        }
        /// <summary>
        /// Fades in while moving from where the element stands to the anchored position given,
        /// over MoveInTime seconds.
        /// </summary>
        public static IObservable<IAnimation> MoveIn(
            this IObservable<IAnimation> ob,
            Vector2 position)
        {
            // A null timer selects the UI timer inside Move. There is no pre-offset, so the travel
            // starts from wherever the element currently is.
            return ob.WhenAll(
                a => a.FadeIn(MoveInTime),
                a => a.SelectMany(anim => Lerp(anim, p => anim.rectTransform.anchoredPosition = p, () => anim.rectTransform.anchoredPosition, from => position, MoveInTime, CurveUtil.Easing.None, null)));
        }
        /// <summary>
        /// Fixed duration, in timer seconds, for the position overload of MoveIn.
        /// </summary>
        private const float MoveInTime = 0.5f;
        /// <summary>
        /// Moves by delta while fading to 0. The trailing Do then subtracts delta, putting the now
        /// invisible element back at its starting position.
        /// </summary>
        public static IObservable<IAnimation> MoveOut(
            this IObservable<IAnimation> ob,
            Vector2 delta,
            float time,
            CurveUtil.Easing easing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            return ob.WhenAll(
                    a => a.FadeOut(time, easing, timer),
                    a => a.Move(delta, time, easing, timer))
                .Do(a => a.rectTransform.anchoredPosition -= delta);
        }
        /// <summary>
        /// Trace at (0,0) with delta (100,0): MoveIn jumps to (-100,0) and slides in to (0,0).
        /// After the hold, MoveOut(-delta) slides back to (-100,0), and its final Do restores
        /// (0,0). The element enters and leaves on the same side and ends at its original spot.
        /// </summary>
        public static IObservable<IAnimation> MoveInOut(
            this IObservable<IAnimation> ob,
            Vector2 delta,
            float time,
            float fadeTime,
            CurveUtil.Easing fadeInEasing = CurveUtil.Easing.None,
            CurveUtil.Easing fadeOutEasing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            return ob.MoveIn(delta, fadeTime, fadeInEasing, timer)
                .Delay(time - 2 * fadeTime, timer ?? DefaultTimer)
                .MoveOut(-delta, fadeTime, fadeOutEasing, timer);
        }
        #endregion
        #region Rotate
        // <summary>
        // 回転
        // </summary>
        public static IObservable<IAnimation> RotateIn(
            this IObservable<IAnimation> ob,
            float deltaDeg,
            float time,
            CurveUtil.Easing easing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            // Pre-rotates by -deltaDeg so that the following Rotate(deltaDeg) lands on the
            // starting orientation.
            return ob.Do(a => a.rectTransform.localRotation *= Quaternion.AngleAxis(-deltaDeg, Vector3.forward))
                .WhenAll(
                    a => a.FadeIn(time, easing, timer),
                    a => a.Rotate(deltaDeg, time, easing, timer));
        }
        /// <summary>
        /// After turning by deltaDeg and fading out, the rotation is undone, so the hidden element
        /// keeps its original orientation.
        /// </summary>
        public static IObservable<IAnimation> RotateOut(
            this IObservable<IAnimation> ob,
            float deltaDeg,
            float time,
            CurveUtil.Easing easing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            return ob.WhenAll(
                    a => a.FadeOut(time, easing, timer),
                    a => a.Rotate(deltaDeg, time, easing, timer))
                .Do(a => a.rectTransform.localRotation *= Quaternion.AngleAxis(-deltaDeg, Vector3.forward));
        }
        public static IObservable<IAnimation> RotateInOut(
            this IObservable<IAnimation> ob,
            float deltaDeg,
            float time,
            float fadeTime,
            CurveUtil.Easing fadeInEasing = CurveUtil.Easing.None,
            CurveUtil.Easing fadeOutEasing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            // The exit turns by -deltaDeg. With deltaDeg 90, the element turns in from -90°
            // relative to rest, turns back out toward -90°, and is then reset.
            return ob.RotateIn(deltaDeg, fadeTime, fadeInEasing, timer)
                .Delay(time - 2 * fadeTime, timer ?? DefaultTimer)
                .RotateOut(-deltaDeg, fadeTime, fadeOutEasing, timer);
        }
        #endregion
        #region
        // <summary>
        // 倍率変更
        // </summary>
        public static IObservable<IAnimation> ScaleIn(
            this IObservable<IAnimation> ob,
            Vector2 scale,
            float time,
            CurveUtil.Easing easing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            // Clamping each axis to at least 0.01 keeps the reciprocal below here finite. A 0 or
            // negative value becomes 0.01, so the pre-shrink is at most a factor of 100.
            scale = new Vector2(Mathf.Max(0.01f, scale.x), Mathf.Max(0.01f, scale.y));
            // For example, scale (2,2) from local (1,1) shrinks the element to (0.5,0.5); Scale
            // then doubles it back to (1,1) while it fades in.
            return ob.Do(a => a.rectTransform.MultiplyLocalScale(new Vector2(1f / scale.x, 1f / scale.y)))
                .WhenAll(
                    a => a.FadeIn(time, easing, timer),
                    a => a.Scale(scale, time, easing, timer));
        }
        /// <summary>
        /// Fades in while growing (or shrinking) from startScale of the element's size back to it,
        /// over frame seconds. Callers name the arguments; startScale 0.5 is ScaleIn with scale 2.
        /// </summary>
        public static IObservable<IAnimation> ScaleIn(
            this IObservable<IAnimation> ob,
            float frame,
            Vector2 startScale,
            CurveUtil.Easing easing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            return ob.ScaleIn(new Vector2(1f / startScale.x, 1f / startScale.y), frame, easing, timer);
        }
        public static IObservable<IAnimation> ScaleOut(
            this IObservable<IAnimation> ob,
            Vector2 scale,
            float time,
            CurveUtil.Easing easing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            // Scale moves toward local·scale while fading out, and the final multiply by 1/scale
            // restores the original size. For example, scale 0.5 shrinks 1 to 0.5 and then resets
            // it to 1.
            scale = new Vector2(Mathf.Max(0.01f, scale.x), Mathf.Max(0.01f, scale.y));
            return ob.WhenAll(
                    a => a.FadeOut(time, easing, timer),
                    a => a.Scale(scale, time, easing, timer))
                .Do(a => a.rectTransform.MultiplyLocalScale(new Vector2(1f / scale.x, 1f / scale.y)));
        }
        public static IObservable<IAnimation> ScaleInOut(
            this IObservable<IAnimation> ob,
            Vector2 scale,
            float time,
            float fadeTime,
            CurveUtil.Easing fadeInEasing = CurveUtil.Easing.None,
            CurveUtil.Easing fadeOutEasing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            scale = new Vector2(Mathf.Max(0.01f, scale.x), Mathf.Max(0.01f, scale.y));
            // The exit uses the reciprocal. With scale 2, the element grows in from 0.5 to 1,
            // holds, shrinks out from 1 to 0.5, and is then reset to 1.
            return ob.ScaleIn(scale, fadeTime, fadeInEasing, timer)
                .Delay(time - 2 * fadeTime, timer ?? DefaultTimer)
                .ScaleOut(new Vector2(1f / scale.x, 1f / scale.y), fadeTime, fadeOutEasing, timer);
        }
        #endregion

        #region
        // <summary>
        // 移動・回転・拡縮
        // </summary>
        public static IObservable<IAnimation> XformIn(
            this IObservable<IAnimation> ob,
            Vector2 delta,
            float deltaDeg,
            Vector2 scale,
            float time,
            CurveUtil.Easing easing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            // The three pre-offsets touch separate properties, so their order does not matter.
            // Each one is the inverse of the matching branch below, so all four parallel branches
            // end on the starting transform.
            scale = new Vector2(Mathf.Max(0.01f, scale.x), Mathf.Max(0.01f, scale.y));
            return ob.Do(a =>
                {
                    a.rectTransform.anchoredPosition -= delta;
                    a.rectTransform.localRotation *= Quaternion.AngleAxis(-deltaDeg, Vector3.forward);
                    a.rectTransform.MultiplyLocalScale(new Vector2(1f / scale.x, 1f / scale.y));
                })
                .WhenAll(
                    a => a.FadeIn(time, easing, timer),
                    a => a.Move(delta, time, easing, timer),
                    a => a.Rotate(deltaDeg, time, easing, timer),
                    a => a.Scale(scale, time, easing, timer));
        }
        public static IObservable<IAnimation> XformOut(
            this IObservable<IAnimation> ob,
            Vector2 delta,
            float deltaDeg,
            Vector2 scale,
            float time,
            CurveUtil.Easing easing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            // Clamped the same way as XformIn so that the inverse scale applied after the branches
            // stays finite.
            scale = new Vector2(Mathf.Max(0.01f, scale.x), Mathf.Max(0.01f, scale.y));
            return ob.WhenAll(
                    a => a.FadeOut(time, easing, timer),
                    a => a.Move(delta, time, easing, timer),
                    a => a.Rotate(deltaDeg, time, easing, timer),
                    a => a.Scale(scale, time, easing, timer))
                .Do(a =>
                {
                    // Undoes the move, turn and scale once all four branches have completed,
                    // leaving the faded element at its original transform.
                    a.rectTransform.anchoredPosition -= delta;
                    a.rectTransform.localRotation *= Quaternion.AngleAxis(-deltaDeg, Vector3.forward);
                    a.rectTransform.MultiplyLocalScale(new Vector2(1f / scale.x, 1f / scale.y));
                });
        }
        public static IObservable<IAnimation> XformInOut(
            this IObservable<IAnimation> ob,
            Vector2 delta,
            float deltaDeg,
            Vector2 scale,
            float time,
            float fadeTime,
            CurveUtil.Easing fadeInEasing = CurveUtil.Easing.None,
            CurveUtil.Easing fadeOutEasing = CurveUtil.Easing.None,
            TimeNode timer = null)
        {
            scale = new Vector2(Mathf.Max(0.01f, scale.x), Mathf.Max(0.01f, scale.y));
            // The exit reverses every part: it moves back by delta, turns back by deltaDeg and
            // scales by the reciprocal. The element therefore leaves the way it came and is reset
            // afterwards.
            return ob.XformIn(delta, deltaDeg, scale, fadeTime, fadeInEasing, timer)
                .Delay(time - 2 * fadeTime, timer ?? DefaultTimer)
                .XformOut(-delta, -deltaDeg, new Vector2(1f / scale.x, 1f / scale.y), fadeTime, fadeOutEasing, timer);
        }
        #endregion

        // <summary>
        // 振動（移動なしで振動したい場合は、 parent を使用すること）
        // </summary>
        public static IObservable<IAnimation> Quake(
            this IObservable<IAnimation> ob,
            Vector2 delta,
            int count,
            float timePerCount,
            TimeNode timer = null)
        {
            // Calls Move directly because the curve is an oscillation rather than a lerp; the
            // duration is count·timePerCount.
            return ob.SelectMany(anim => Move<Vector2>(
                anim,
                p => anim.rectTransform.anchoredPosition = p,
                () =>
                {
                    // The rest position is captured once, when the step begins, and every sample
                    // is offset from it.
                    Vector2 o = anim.rectTransform.anchoredPosition;
                    // For example, count 3 and timePerCount 0.1 give 0.3 s covering three sine
                    // cycles, with offsets between -delta and +delta. An integer count makes the
                    // sine zero at s = 0 and s = 1, so the offset is zero at both ends of the
                    // curve's input.
                    return s => o + delta * Mathf.Sin(2 * Mathf.PI * s * count);
                },
                count * timePerCount,
                CurveUtil.Easing.None,
                timer));
        }

        #region IAnimation
        /// <summary>
        /// Every step reads and writes the element only through this adapter. Transform steps use
        /// rectTransform, and fade and tint steps use alpha and color.
        /// </summary>
        public interface IAnimation
        {
            float alpha { get; set; }
            Color color { get; set; }
            RectTransform rectTransform { get; }
        }

        /// <summary>
        /// Alpha always reads 1 and color white, and writes are dropped. Fade and tint steps still
        /// take their full time but change nothing; for example, FadeIn lerps from 1 to 1.
        /// </summary>
        private class RectTransformAnimation : IAnimation
        {
            public float alpha
            {
                get { return 1f; }
                set { }
            }
            public Color color
            {
                get { return Color.white; }
                set { }
            }
            public RectTransform rectTransform { get; private set; }

            public RectTransformAnimation(RectTransform rectTransform)
            {
                this.rectTransform = rectTransform;
            }
        }

        private class GraphicAnimation : IAnimation
        {
            public Graphic g;
            public float alpha
            {
                get { return g.color.a; }
                // Rebuilds the color from the current r, g and b and replaces only alpha.
                set { g.color = new Color(color.r, color.g, color.b, value); }
            }
            public Color color
            {
                get { return g.color; }
                set { g.color = value; }
            }
            public RectTransform rectTransform { get; private set; }

            public GraphicAnimation(Graphic g)
            {
                this.g = g;
                rectTransform = g.GetComponent<RectTransform>();
            }
        }

        private class ImageAnimation : IAnimation
        {
            public Image image;
            public float alpha
            {
                get { return image.color.a; }
                set { image.SetAlpha(value); }
            }
            public Color color
            {
                get { return image.color; }
                set { image.color = value; }
            }
            public RectTransform rectTransform { get; private set; }

            public ImageAnimation(Image image)
            {
                this.image = image;
                // The null-conditional means a null image leaves rectTransform null instead of
                // throwing here.
                rectTransform = image?.GetComponent<RectTransform>();
            }
        }

        private class TextAnimation : IAnimation
        {
            public Text text;
            public float alpha
            {
                get { return text.color.a; }
                set { text.SetAlpha(value); }
            }
            public Color color
            {
                get { return text.color; }
                set { text.color = value; }
            }
            public RectTransform rectTransform { get; private set; }

            public TextAnimation(Text text)
            {
                this.text = text;
                rectTransform = text.GetComponent<RectTransform>();
            }
        }

        private class ImagesAndTextsAnimation : IAnimation
        {
            /// <summary>
            /// Both arrays are filled once in the constructor, so children added later are not
            /// animated.
            /// </summary>
            public Image[] images;
            public Text[] texts;
            public float alpha
            {
                // Goes through color: the first Image's alpha, otherwise the first Text's,
                // otherwise 1.
                get { return color.a; }
                set
                {
                    // Writes the same alpha to every collected Image and Text.
                    foreach (var image in images)
                    {
                        image.SetAlpha(value);
                    }
                    foreach (var text in texts)
                    {
                        text.SetAlpha(value);
                    }
                }
            }
            public Color color
            {
                get
                {
                    // Only the first element is reported, so the start of a tint or fade follows
                    // it even when children differ.
                    if (images.Any()) return images.First().color;
                    if (texts.Any()) return texts.First().color;
                    return Color.white;
                }
                set
                {
                    foreach (var image in images)
                    {
                        // Writes the same color to every collected Image and Text.
                        image.color = value;
                    }
                    foreach (var image in texts)
                    {
                        image.color = value;
                    }
                }
            }
            public RectTransform rectTransform { get; private set; }

            public ImagesAndTextsAnimation(GameObject obj)
            {
                // GetComponentsInChildren includes obj itself and, by default, only active
                // objects.
                images = obj.GetComponentsInChildren<Image>();
                texts = obj.GetComponentsInChildren<Text>();
                rectTransform = obj.GetComponent<RectTransform>();
            }
        }
        private class CanvasGroupAnimation : IAnimation
        {
            public CanvasGroup canvasGroup;
            public float alpha
            {
                get { return canvasGroup.alpha; }
                set { canvasGroup.alpha = value; }
            }
            public Color color
            {
                // Reports white with the group's alpha; the setter keeps only the alpha, so TintTo
                // acts as a fade here.
                get { return new Color(1, 1, 1, canvasGroup.alpha); }
                set { canvasGroup.alpha = value.a; }
            }
            public RectTransform rectTransform { get; private set; }

            public CanvasGroupAnimation(CanvasGroup canvasGroup)
            {
                this.canvasGroup = canvasGroup;
                this.rectTransform = canvasGroup.GetComponent<RectTransform>();
            }
        }

        /// <summary>
        /// Each factory builds its adapter immediately, including any GetComponent lookup, and the
        /// one-value stream hands that same instance to every subscription.
        /// </summary>
        public static IObservable<IAnimation> Anim(this RectTransform rectTransform)
        {
            return Observable.Return<IAnimation>(new RectTransformAnimation(rectTransform));
        }
        public static IObservable<IAnimation> Anim(this Graphic g)
        {
            return Observable.Return<IAnimation>(new GraphicAnimation(g));
        }
        public static IObservable<IAnimation> Anim(this Image image)
        {
            return Observable.Return<IAnimation>(new ImageAnimation(image));
        }
        public static IObservable<IAnimation> Anim(this Text text)
        {
            return Observable.Return<IAnimation>(new TextAnimation(text));
        }
        /// <summary>
        /// Collects every Image and Text under obj so that a single fade or tint drives them all.
        /// </summary>
        public static IObservable<IAnimation> ImagesAndTextsAnim(this GameObject obj)
        {
            return Observable.Return<IAnimation>(new ImagesAndTextsAnimation(obj));
        }
        
        /// <summary>
        /// Fades act on the group's alpha, which covers all of the group's children at once.
        /// </summary>
        public static IObservable<IAnimation> Anim(this CanvasGroup canvasGroup)
        {
            return Observable.Return<IAnimation>(new CanvasGroupAnimation(canvasGroup));
        }
        #endregion
    }
}
