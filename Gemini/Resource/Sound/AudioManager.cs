/*
 * Front end for all game audio. It wires a background-music SoundComponent to a BgmController,
 * keeps a second SoundComponent for sound effects, and holds an in-memory table of permanently
 * loaded system effect clips. Initialize must be awaited before any other member is used, because
 * it builds the controller, the caches and the clip table. Music and jingle requests go through
 * the BgmController, which handles fading and ducking. Effect requests try the system table first
 * and fall back to asset-bundle loading through the effect component. The volume properties write
 * to the components, which fold them into their sources.
 */
using GeServerAgent.Model.Entity.ViewModel.Option;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;
using Gemini.Config;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini.Resource.Sound
{
    [Prefab("Sound/AudioManager",true)]
    public class AudioManager : SingletonMonoBehaviour<AudioManager>
    {
        [SerializeField]
        private SoundComponent bgmComponent;
        [SerializeField]
        private SoundComponent seComponent;
        [SerializeField]
        private SystemSESet systemSeSet;

        /// <summary>
        /// Keyed by clip name. It is filled in Initialize and afterwards only read, by
        /// LoadSystemSe.
        /// </summary>
        private Dictionary<string, AudioClip> systemSeClips = new Dictionary<string, AudioClip>();
        private BgmController bgmController;

        /// <summary>
        /// Both flags read bgmController, which is null until Initialize has run.
        /// </summary>
        public bool IsPlayingBgm => bgmController.IsPlaying;
        public bool IsPlayingJingle => bgmController.IsPlayingJingle;

        public float BgmVolume
        {
            get { return bgmComponent.Volume; }
            set { bgmComponent.Volume = value; }
        }

        public float SeVolume
        {
            get { return seComponent.Volume; }
            set { seComponent.Volume = value; }
        }

        public async Task Initialize()
        {
            // The music component gets a cache sized by BgmConfig so loaded tracks can be reused;
            // the effect component is given capacity 0.
            bgmComponent.Initialize(BgmConfig.AudioClipCacheCapacity);
            seComponent.Initialize(0);
            // MasterVolume multiplies Volume inside each component's SourceVolume, so these fixed
            // factors scale every option-derived volume.
            bgmComponent.MasterVolume = 0.2816f;
            seComponent.MasterVolume = 0.156f;
            bgmController = new BgmController(bgmComponent);
            // Each permanent bundle is loaded in full. Entries whose data is null are dropped, and
            // a later clip with the same name replaces an earlier one.
            foreach (var packageName in SEConfig.PermanentResourceAssetBundleNames)
            {
                var assets = await AssetBundleLoader.Instance.LoaderForDefault.LoadAllAssets<AudioClip>(packageName, true);
                foreach (var clip in assets.Where(a=>a.data != null).Select(a=>a.data))
                {
                    if(clip != null)
                        systemSeClips[clip.name] = clip;
                }
            }
            // Runs last so the option-derived volumes land on components that are already
            // initialized.
            this.SetVolume(OptionService.Instance.OptionData);
        }

        public void SetVolume(PlayerOption data)
        {
            // Without option data both channels fall back to 100, which after dividing by 100
            // passes 1 to the config curve.
            var bgmVolume = data != null ? SoundVolumeConfig.SwitchBoolVolume(data.MasterMute, data.BgmMute, data.BgmVolume) : 100f;
            this.BgmVolume = SoundVolumeConfig.CalcBgmVolume(bgmVolume / 100f);
            var seVolume = data != null ? SoundVolumeConfig.SwitchBoolVolume(data.MasterMute, data.SeMute, data.SeVolume) : 100f;
            this.SeVolume = SoundVolumeConfig.CalcSeVolume(seVolume / 100f);
        }
        
        public AudioClip CurrentBgm => bgmController.CurrentBgm;

        /// <summary>
        /// The argument order differs from BgmController.PlayBgm, which takes fadeInTime first; the
        /// call below reorders them.
        /// </summary>
        public void PlayBgm(AudioClip clip, float fadeOutTime = 0.5f, bool loop = true, bool force = false, float fadeInTime = 0f)
        {
            bgmController.PlayBgm(clip, fadeInTime, fadeOutTime, loop, force);
        }

        public void PlayBgm(string assetPath, float fadeOutTime = 0.5f, bool loop = true, bool force = false, float fadeInTime = 0f)
        {
            bgmController.PlayBgm(new BgmAssetBundleLoader(assetPath), fadeInTime, fadeOutTime, loop, force);
        }

        public void StopBgm(float fadeOutTime = 0.5f)
        {
            bgmController.StopBgm(fadeOutTime);
        }

        public void PlayJingle(AudioClip clip, float volume = 1f)
        {
            bgmController.PlayJingle(clip, volume);
        }

        public void PlayJingle(string assetPath, float volume = 1f)
        {
            bgmController.PlayJingle(new JingleAssetBundleLoader(assetPath), volume);
        }

        public void StopJingle()
        {
            bgmController.StopJingle();
        }

        /// <summary>
        /// A looping effect takes over the component's single main source and replaces any clip
        /// looping there. A one-shot layers on that source without interrupting it.
        /// </summary>
        public void PlaySe(AudioClip clip, float volume = 1f, bool loop = false)
        {
            if (loop)
            {
                seComponent.Play(clip, volume, loop);
            }
            else
            {
                seComponent.PlayOneShot(clip, volume);
            }
        }

        /// <summary>
        /// Clips loaded in Initialize take priority. Only keys missing from that table are fetched
        /// from asset bundles, asynchronously, so playback starts once loading finishes.
        /// </summary>
        public void PlaySe(string key, float volume = 1f, bool loop = false)
        {
            var clip = LoadSystemSe(key);
            if (clip != null)
            {
                PlaySe(clip,volume,loop);
                return;
            }
            if (loop)
            {
                seComponent.Play(new SeAssetBundleLoader(key), volume, loop);
            }
            else
            {
                seComponent.PlayOneShot(new SeAssetBundleLoader(key), volume);
            }
        }

        public void PlaySe(SystemSE se, float volume = 1f)
        {
            var seSetting = systemSeSet.GetSESetting(se);
            seSetting.Play();
        }

        public void PauseSe()
        {
            seComponent.PauseAll();
        }

        public void UnPauseSe()
        {
            seComponent.UnPauseAll();
        }

        public void StopSe()
        {
            seComponent.StopAll();
        }

        /// <summary>
        /// Music and jingle clips both go through the music component's cache, so a clip loaded
        /// here is found again there when a loader with a matching key plays it.
        /// </summary>
        public async Task<AudioClip> LoadBgm(string assetPath)
        {
            return await bgmComponent.LoadAsync(new BgmAssetBundleLoader(assetPath));
        }
        
        public async Task<AudioClip> LoadJingle(string assetPath)
        {
            return await bgmComponent.LoadAsync(new JingleAssetBundleLoader(assetPath));
        }

        /// <summary>
        /// A name missing from the table yields null rather than an exception.
        /// </summary>
        public AudioClip LoadSystemSe(string clipName)
        {
            if (!systemSeClips.TryGetValue(clipName, out var res))
            {
                return null;
            }
            return res;
        }

        public async Task<AudioClip> LoadSe(string clipName)
        {
            return await seComponent.LoadAsync(new SeAssetBundleLoader(clipName));
        }

        /// <summary>
        /// Controllers made here are advanced by the component's per-frame Update but are separate
        /// from the track that BgmController manages.
        /// </summary>
        public ISoundController MakeBgmController(AudioClip clip)
        {
            return bgmComponent.MakeController(clip);
        }

        public ISoundController MakeSeController(AudioClip clip)
        {
            return seComponent.MakeController(clip);
        }

        public ISoundController MakeSeController()
        {
            return seComponent.MakeController();
        }
    }
}
