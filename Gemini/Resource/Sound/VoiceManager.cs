/*
 * Plays and loads voice clips through a single SoundComponent and adjusts its volume from the
 * player's options. Voice URLs always go through a new Mp3FileLoader, so loading, preloading and
 * cache checks share that loader's disk cache keyed by URL. Initialize must run before playback to
 * set the component's clip cache capacity and master volume. Scenario code can also borrow extra
 * AudioSources from the component's pool, one per slot, and must return them all with
 * ClearScenarioAudioSource.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Option;
using GeServerAgent.Utility;
using Gemini.Config;
using UnityEngine;

namespace Gemini.Resource.Sound
{
    [Prefab("Sound/VoiceManager")]
    public class VoiceManager : SingletonMonoBehaviour<VoiceManager>
    {
        [SerializeField] private SoundComponent voiceComponent;

        /// <summary>
        /// Sources borrowed from the component pool, keyed by scenario slot number, and kept until
        /// ClearScenarioAudioSource returns them.
        /// </summary>
        private Dictionary<int, AudioSource> scenarioAudioSources = new Dictionary<int, AudioSource>();

        public float VoiceVolume
        {
            get => voiceComponent.Volume;
            set => voiceComponent.Volume = value;
        }

        public async Task Initialize()
        {
            voiceComponent.Initialize(VoiceConfig.AudioClipCacheCapacity);
            // The master volume is fixed at 0.6 here, separately from the option-driven
            // VoiceVolume.
            voiceComponent.MasterVolume = 0.6f;

            SetVolume(GeServerAgent.Model.Service.OptionService.Instance.OptionData);
        }

        public void SetVolume(PlayerOption data)
        {
            // Option volumes are on a 0 to 100 scale, and missing options count as full volume.
            // For example, 80 becomes 0.8 before CalcVoiceVolume is applied.
            var value = data != null
                ? SoundVolumeConfig.SwitchBoolVolume(data.MasterMute, data.VoiceMute, data.VoiceVolume)
                : 100f;

            VoiceVolume = SoundVolumeConfig.CalcVoiceVolume(value / 100f);
        }

        public void PlayVoice(AudioClip clip, float volume = 1f)
        {
            voiceComponent.Play(clip, volume, false);
        }

        public void PlayVoice(string url, float volume = 1f)
        {
            voiceComponent.Play(MakeLoader(url), volume, false);
        }

        public void PauseVoice()
        {
            voiceComponent.PauseAll();
        }

        public void UnPauseVoice()
        {
            voiceComponent.UnPauseAll();
        }

        public void StopVoice()
        {
            voiceComponent.StopAll();
        }

        public async Task<AudioClip> LoadVoice(string url)
        {
            return await voiceComponent.LoadAsync(MakeLoader(url));
        }

        public IEnumerator LoadOnFrame(string url)
        {
            yield return voiceComponent.LoadOnFrame(MakeLoader(url));
        }

        public async Task PreloadVoice(string url)
        {
            await voiceComponent.LoadAsync(MakeLoader(url));
        }

        public ISoundController MakeVoiceController(AudioClip clip)
        {
            return voiceComponent.MakeController(clip, 1f);
        }

        private ISoundResourceLoader MakeLoader(string url)
        {
            // A fresh loader is built on every call; it holds no state beyond the URL.
            return new Mp3FileLoader(url);
        }

        public bool HasLocalCache(string url)
        {
            return MakeLoader(url).HasLocalCache();
        }

        /// <summary>
        /// Download errors are logged rather than rethrown, and onFinally runs whether the download
        /// succeeds or fails.
        /// </summary>
        public async Task DownloadToLocalCache(string url, Action onFinally = null)
        {
            try
            {
                await MakeLoader(url).DownloadToLocalCacheAsync();
            }
            catch (Exception e)
            {
                GeLogger.Error(e);
            }
            finally
            {
                onFinally?.Invoke();
            }
        }

        public AudioSource GetScenarioDefaultAudioSource()
        {
            return voiceComponent.MainAudioSource;
        }

        public AudioSource GetScenarioAudioSource(int slot)
        {
            if (scenarioAudioSources.TryGetValue(slot, out var audioSource))
            {
                return audioSource;
            }
            // The first request for a slot takes a source from the pool and stores it, and later
            // requests for the same slot get that same source back.
            return scenarioAudioSources[slot] = voiceComponent.PopSourceFromPool();
        }

        public void ClearScenarioAudioSource()
        {
            // Each borrowed source goes back to the pool once before the map is emptied, so
            // nothing is left checked out.
            foreach (var source in scenarioAudioSources.Values)
            {
                voiceComponent.PushSourceFromPool(source);
            }
            scenarioAudioSources.Clear();
        }
    }
}
