/*
 * Preset slide fade: the constructor uses setParameter to fix a white fade-in from the right over
 * 1000 ms, replacing ScFadeSlide's serialized defaults.
 */
using UnityEngine;
using UniRx;
using Gemini.ScenarioEditor;

namespace Gemini.Scenario
{
    /// <summary>
    /// フェードイン　やフェードアウト時に使う画面演出
    /// </summary>
    [ScenarioCommand(Category = "Effect", DisplayName = "Fade In Right White 1000", SimpleDescription = "右フェードイン・白・1000")]
    public class ScFadeInRightWhite1000 : ScFadeSlide
    {
        public ScFadeInRightWhite1000()
        {
            setParameter(ScenarioFadeType.fadeIn, ScenarioSlideFadeType.right, ScenarioColorType.white, 1000.0f);
        }
    }

}
