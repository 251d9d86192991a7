/*
 * Preset up/down fade: the constructor uses setParameter to fix a black upward fade-out over 1500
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
    [ScenarioCommand(Category = "Effect", DisplayName = "Fade Out Up Black 1500", SimpleDescription = "上フェードアウト・黒・1500")]
    public class ScFadeOutUpBlack1500 : ScFadeUpDown
    {
        public ScFadeOutUpBlack1500()
        {
            setParameter(ScenarioFadeType.fadeOut, ScenarioUpDownFadeType.up, ScenarioColorType.black, 1500.0f);
        }
    }

}
