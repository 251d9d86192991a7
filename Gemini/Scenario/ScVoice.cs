/*
 * Scenario command that plays one character voice through VoiceManager. InitializeConstructor
 * turns voiceName into an asset URL, and Preload loads that URL ahead of time. OnStart stops any
 * current voice, plays the URL if one was found and advances. Dispose stops the voice again.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;

using Gemini.Config;
using Gemini.Resource.Sound;
using Gemini.ScenarioEditor;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "Sound", DisplayName = "Voice Setting", SimpleDescription = "キャラクターのボイス再生の設定")]
    public class ScVoice : ScenarioCommand, IPreloadable, IDisposable
    {
        [SerializeField]
        [Tooltip("ボイス名(CharacterVoiceより下のフォルダ名含むパス)")]
        string voiceName;

        /// <summary>
        /// Empty until InitializeConstructor runs. If it stays empty, OnStart only stops the
        /// current voice.
        /// </summary>
        private string url; // ボイスのファイルパス

        public ScVoice() { }

        public override void InitializeConstructor()
        {
            this.url = VoiceConfig.GetVoiceAssetUrl(voiceName, false);
        }

        public override void OnStart(ScenarioMainModel model)
        {
            // 再生中のボイスを停止する
            VoiceManager.Instance.StopVoice();

            if (!string.IsNullOrEmpty(url))
            {
                // Played with 1 as the second argument and not awaited, so the command advances
                // while the voice is still playing.
                VoiceManager.Instance.PlayVoice(url, 1f);
            }
            ToNextState();
        }

        public void Dispose()
        {
            VoiceManager.Instance.StopVoice();
        }

        public async Task Preload()
        {
            await VoiceManager.Instance.PreloadVoice(url);
        }
    }
}
