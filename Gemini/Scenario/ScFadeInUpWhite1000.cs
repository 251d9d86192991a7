/*
 * Preset up/down fade: the constructor uses setParameter to fix a white upward fade-in over 1000
 * ms, replacing ScFadeUpDown's serialized defaults.
 */
using UnityEngine;
using UniRx;
using Gemini.ScenarioEditor;

namespace Gemini.Scenario
{
    /// <summary>
    /// フェードイン　やフェードアウト時に使う画面演出
    /// </summary>
    [ScenarioCommand(Category = "Effect", DisplayName = "Fade In Up White 1000", SimpleDescription = "上フェードイン・白・1000")]
    public class ScFadeInUpWhite1000 : ScFadeUpDown
    {
        public ScFadeInUpWhite1000()
        {
            setParameter(ScenarioFadeType.fadeIn, ScenarioUpDownFadeType.up, ScenarioColorType.white, 1000.0f);
        }
    }

}
