/*
 * Scenario command that plays or stops a sound effect, or plays a jingle. A name that contains
 * "jingle" in any letter case has its folder prefix removed and goes through a GachaSeStream
 * jingle clip. Any other name goes to the model's slot-based SE playback, where an empty name
 * stops that slot. Every path advances at once.
 */
using System;
using UnityEngine;

using Gemini.Config;
using Gemini.ScenarioEditor;
using Gemini.Gacha.Animation;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "Sound", DisplayName = "SE Setting", SimpleDescription = "SE再生の設定")]
    public class ScSoundEffect : ScenarioCommand
    {
        [SerializeField]
        [Tooltip("再生するSePath")]
        string seName;

        [SerializeField]
        [Tooltip("ループ(システム音のみ設定可)")]
        bool loop;

        [SerializeField]
        [Tooltip("スロット(0～7を指定)")]
        int slot;

        [SerializeField]
        [Tooltip("fade時間(ミリ秒)")]
        private float fadeTime = -1f;

        public ScSoundEffect() { }
        public ScSoundEffect(string name, bool isLoop = false)
        {
            seName = name;
            loop = isLoop;
        }

        public override void OnStart(ScenarioMainModel model)
        {
            // The test ignores case, but only the exact prefixes "Jingle/" and "jingle/" are
            // removed. For example, "Jingle/Fanfare" becomes "Fanfare". The field itself is
            // overwritten, so the stripped name stays if the command starts again.
            if (seName.ToLower().Contains("jingle"))
            {
                // ジングル再生
                seName = seName.Replace("Jingle/", "").Replace("jingle/", "");
                var jingle = new GachaSeStream().EditJingleClip(seName, 0f);
                // The returned delegate may be null, and then nothing is invoked. Otherwise it is
                // called with 1.
                jingle?.Invoke(1f);
            }
            else
            {
                // Only positive millisecond values produce a fade. For example, 250 becomes 0.25
                // s, while the default -1 or 0 gives 0.
                float fTime = (fadeTime > 0) ? fadeTime / 1000f : 0;

                if (string.IsNullOrEmpty(seName))
                {
                    model.StopSE(slot, fTime);
                }
                else
                {
                    model.PlaySE(slot, seName, loop, fTime);
                }
            }

            ToNextState();
        }
    }
}
