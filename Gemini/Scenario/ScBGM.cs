/*
 * Scenario command that starts a background music track: it turns the editor fade time from
 * milliseconds into seconds, asks the scenario model to play the named track, and moves to the
 * next state at once without waiting for the fade.
 */
using UnityEngine;

using Gemini.ScenarioEditor;
using Gemini.Config;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "Sound", DisplayName = "BGM Setting", SimpleDescription = "BGM再生の設定")]
    public class ScBGM : ScenarioCommand
    {
        [SerializeField]
        [Tooltip("再生するBgmPath")]
        string bgmName;

        bool loop;

        [SerializeField]
        [Tooltip("Bgmのfade時間(ミリ秒)")]
        private float fadeBgmTime = -1f;

        public ScBGM() { }
        public ScBGM(string name, bool isLoop = true)
        {
            bgmName = name;
            loop = isLoop;
        }

        public override void OnStart(ScenarioMainModel model)
        {
            // A negative value (the default is -1) means no fade was set, so 0.5 s is used. For
            // example, 1500 becomes 1.5 s and 0 becomes 0 s.
            float fadeTime = fadeBgmTime < 0 ? 0.5f : fadeBgmTime / 1000f;
            model.PlayBGM(bgmName, fadeTime, true);

            ToNextState();
        }
    }
}
