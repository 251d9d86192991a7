/*
 * Preset slide fade: the constructor uses setParameter to fix a black fade-out to the right over
 * 1500 ms, replacing ScFadeSlide's serialized defaults.
 */
using UnityEngine;
using UniRx;
using Gemini.ScenarioEditor;

namespace Gemini.Scenario
{
    /// <summary>
    /// フェードイン　やフェードアウト時に使う画面演出
    /// </summary>
    [ScenarioCommand(Category = "Effect", DisplayName = "Fade Out Right Black 1500", SimpleDescription = "右フェードアウト・黒・1500")]
    public class ScFadeOutRightBlack1500 : ScFadeSlide
    {
        public ScFadeOutRightBlack1500()
        {
            setParameter(ScenarioFadeType.fadeOut, ScenarioSlideFadeType.right, ScenarioColorType.black, 1500.0f);
        }
    }

}
