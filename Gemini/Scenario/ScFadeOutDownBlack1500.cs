/*
 * Preset up/down fade: the constructor uses setParameter to fix a black downward fade-out over
 * 1500 ms, replacing ScFadeUpDown's serialized defaults.
 */
using UnityEngine;
using UniRx;
using Gemini.ScenarioEditor;

namespace Gemini.Scenario
{
    /// <summary>
    /// フェードイン　やフェードアウト時に使う画面演出
    /// </summary>
    [ScenarioCommand(Category = "Effect", DisplayName = "Fade Out Down Black 1500", SimpleDescription = "下フェードアウト・黒・1500")]
    public class ScFadeOutDownBlack1500 : ScFadeUpDown
    {
        public ScFadeOutDownBlack1500()
        {
            setParameter(ScenarioFadeType.fadeOut, ScenarioUpDownFadeType.down, ScenarioColorType.black, 1500.0f);
        }
    }

}
