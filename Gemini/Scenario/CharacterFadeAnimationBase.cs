/*
 * Fades a character's color from one color to another over a time limit, one step per frame in a
 * UniRx micro coroutine. PlayFadeAnimation stores the colors and callback and starts the
 * coroutine. Each step turns elapsed time into progress, lerps the color and hands it to SetColor,
 * which subclasses override. Completed disposes the stream, runs the callback and pins the end
 * color.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;

namespace Gemini.Scenario
{
    public class CharacterFadeAnimationBase
    {
        /// <summary>
        /// Non-null while a fade runs; PlayFadeAnimation ignores new calls until Completed clears
        /// it.
        /// </summary>
        private IDisposable _fadeStream = null;
        private Color _fromCol;
        private Color _toCol;
        protected ScenarioMainModel _model;
        private System.Action OnCompleted { get; set; }
        protected virtual bool UseSkipFade { get; set; } = false;

        public void PlayFadeAnimation(Color fromCol, Color toCol, float timeLimit, System.Action onCompleted)
        {
            if(_fadeStream != null) return;
            _fromCol = fromCol;
            _toCol = toCol;
            OnCompleted = onCompleted;
            _fadeStream = Observable.FromMicroCoroutine(_ => PlayFadeAnimation(timeLimit))
            .Subscribe(_ => { });
        }

        public CharacterFadeAnimationBase SetMainModel(ScenarioMainModel model)
        {
            _model = model;
            return this;
        }

        protected virtual IEnumerator PlayFadeAnimation(float timeLimit)
        {
            var timer = 0f;
            while (timer <= timeLimit){
                // A null model ends the fade without Completed, so the callback never runs and
                // _fadeStream stays set until Skip is called.
                if(_model == null || this == null) yield break;
                // Time advances before the color is set: with timeLimit 1 and a delta of 0.25 the
                // values are 0.25, 0.5, 0.75, 1 and 1.25, the last clamped by Color.Lerp, and then
                // the loop ends.
                timer += TimeNode.Scenario.Delta;
                if(UseSkipFade && _model.IsSkip)
                {
                    Completed();
                    yield break;
                }
                try
                {
                    float val = timer/timeLimit;
                    SetColorCurveValue(val);
                }
                catch(System.DivideByZeroException e)
                {
                    break;
                }
                yield return null;
            }

            Completed();
        }

        protected void Completed()
        {
            _fadeStream?.Dispose();
            _fadeStream = null;

            OnCompleted?.Invoke();
            OnCompleted = null;
            SetColorCurveValue(1f);
        }

        public virtual void SetColorCurveValue(float val)
        {
            SetColor(GetColorCurve(val));
        }

        protected virtual void SetColor(Color col) { }

        protected Color GetColorCurve(float val)
        {
            return Color.Lerp(_fromCol, _toCol, val);
        }

        public void Skip()
        {
            Completed();
        }
    }
}
