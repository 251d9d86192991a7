/*
 * Fades a stand image by writing interpolated colors to its mono/sepia material, rerunning the
 * image's placement action before each color write.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Scenario
{
    public class StandCharacterFadeAnimation : CharacterFadeAnimationBase
    {
        private MonoSepiaMaterial _standMat;
        protected override bool UseSkipFade { get; set; } = true;
        private System.Action act;

        public StandCharacterFadeAnimation(Image stand)
        {
            // CalcPos is read once here, so SetPosition must run before this object is built for
            // the placement to be rerun; the action is null if the component is missing.
            act = stand.GetComponent<ScenarioStandImageCalcSize>()?.CalcPos;
            _standMat = new MonoSepiaMaterial(stand.material);
        }

        protected override IEnumerator PlayFadeAnimation(float timeLimit)
        {
            var timer = 0f;
            while (timer <= timeLimit){
                if(_model == null || this == null) yield break;
                timer += TimeNode.Scenario.Delta;
                // Skip is checked on every step regardless of UseSkipFade, and it completes the
                // fade at once.
                if(_model.IsSkip)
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

        public override void SetColorCurveValue(float val)
        {
            // Routes to the two-argument SetColor, so Completed's final SetColorCurveValue(1f)
            // also reaches the material.
            SetColor(GetColorCurve(val),_standMat);
        }

        protected void SetColor(Color col, MonoSepiaMaterial mat)
        {
            act?.Invoke();
            mat.SetColor(col);
        }

    }
}
