/*
 * Preset slide fade: the constructor uses setParameter to fix a black fade-out to the left over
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
    [ScenarioCommand(Category = "Effect", DisplayName = "Fade Out Left Black 1500", SimpleDescription = "左フェードアウト・黒・1500")]
    public class ScFadeOutLeftBlack1500 : ScFadeSlide
    {
        public ScFadeOutLeftBlack1500()
        {
            setParameter(ScenarioFadeType.fadeOut, ScenarioSlideFadeType.left, ScenarioColorType.black, 1500.0f);
        }
    }

}
