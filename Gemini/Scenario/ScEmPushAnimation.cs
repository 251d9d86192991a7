/*
 * Plays a short press effect on an E-mote slot by shrinking its scale toward 95% and back over 0.2
 * seconds, then advances. The scale curve runs as a coroutine that OnExecute builds once, and
 * OnFinish disposes it.
 */
using System;
using UnityEngine;
using UniRx;
using Gemini.ScenarioEditor;
using Newtonsoft.Json;

namespace Gemini.Scenario
{
    public class ScEmPushAnimation : ScenarioCommand
    {
        [SerializeField, Tooltip("対象E-moteSlot番号(略：可)")] private int slot;
        /// <summary>
        /// Target scale factor: a scale of (1,1,1) dips to (0.95,0.95,0.95).
        /// </summary>
        readonly float SIZE_MULTI = 0.95f;
        IDisposable stream;

        public ScEmPushAnimation() { }
        public ScEmPushAnimation(int slot)
        {
            this.slot = slot;
        }

        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            var fromSize = model.ScenarioMainEmotePlayer
                .EmotePlayer.Invoke(slot).transform.localScale;
            var toSize = fromSize * SIZE_MULTI;
            // fromSize from the first call is captured by the curve; later calls skip the ??= and
            // create no new coroutine.
            stream ??= Observable.FromCoroutine(_ => ScenarioUtil.CurveAnimation<Vector3>(size =>
            {
                model.ScenarioMainEmotePlayer
                .EmotePlayer.Invoke(slot).transform.localScale = size;
            }, t =>
            {
                return SizeCurve(fromSize, toSize, t);
            }, 0.2f, () =>
            {
                ToNextState();
            }, model)).Subscribe(_ => { });
        }

        public override void OnFinish(ScenarioMainModel model)
        {
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
            ToNextState();
        }

        private Vector3 SizeCurve(Vector3 fromSize, Vector3 toSize, float t)
        {
            // Vector3.Lerp clamps its factor. At t = 0.39, sin(t*4) is about 1, giving the full
            // dip. Once t passes π/4 (about 0.785) the sine turns negative, so the scale returns
            // to fromSize.
            var value = Mathf.Sin(t * 4);
            return Vector3.Lerp(fromSize, toSize, value);
        }
    }
}
