/*
 * Owns the AudioSources for one sound channel: a lazily created main source for direct and
 * one-shot playback, and a pool of extra sources handed to SoundController_ objects. Clips come
 * through a SoundResourceCache created by Initialize, which must run before any loader-based call.
 * Each frame, Update advances every active controller with the current Volume × MasterVolume and
 * returns the sources of completed controllers to the pool. Volume changes reach controllers on
 * the next frame. The main source picks them up only when Play or PlayOneShot runs.
 */
using System;
using GeServerAgent.Utility;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gemini.Resource.Sound
{
    public class SoundComponent : MonoBehaviour
    {
        private SoundResourceCache cache;
        private AudioSource mainAudioSource;
        /// <summary>
        /// Per-call multiplier from the last Play. PlayOneShot reapplies it and StopAll resets it
        /// to 1.
        /// </summary>
        private float mainVolumeScale = 1f;
        public float Volume { get; set; } = 1f;
        public float MasterVolume { get; set; } = 1f;
        public AudioSource MainAudioSource
        {
            get
            {
                if (mainAudioSource == null)
                {
                    // Created on first access and set to loop by default; Play overwrites the loop
                    // flag.
                    mainAudioSource = gameObject.AddComponent<AudioSource>();
                    mainAudioSource.volume = SourceVolume;
                    mainAudioSource.loop = true;
                }
                return mainAudioSource;
            }
        }
        private float SourceVolume => Volume * MasterVolume;

        private Stack<AudioSource> pool = new Stack<AudioSource>();
        private List<SoundController_> controllers = new List<SoundController_>();
        /// <summary>
        /// Controllers created during a frame wait here and join the active list at the next
        /// Update, so creating one from a callback never changes the list being iterated.
        /// </summary>
        private List<SoundController_> newControllers = new List<SoundController_>();

        public void Initialize(int cacheCapacity)
        {
            cache = new SoundResourceCache(cacheCapacity);
        }

        public void Play(AudioClip clip, float volume = 1f, bool loop = false)
        {
            MainAudioSource.clip = clip;
            mainVolumeScale = volume;
            // Example: Volume 0.5, MasterVolume 0.2 and volume 0.8 give 0.5 × 0.2 × 0.8 = 0.08.
            MainAudioSource.volume = SourceVolume * volume;
            MainAudioSource.loop = loop;
            MainAudioSource.Play();
        }

        public void Play(ISoundResourceLoader loader, float volume = 1f, bool loop = false)
        {
            // Loading runs in the background, and the clip starts only when the cache returns it.
            TaskUtil.RunAndForget(async () =>
            {
                var clip = await cache.LoadAsync(loader);
                Play(clip, volume, loop);
            });
        }

        public void PlayOneShot(AudioClip clip, float volume = 1f)
        {
            if (clip != null)
            {
                // Keeps the main source at its current playback volume. PlayOneShot then applies its own
                // volume as a multiplier on top.
                MainAudioSource.volume = SourceVolume * mainVolumeScale;
                MainAudioSource.PlayOneShot(clip, volume);
            }
        }

        public void PlayOneShot(ISoundResourceLoader loader, float volume = 1f)
        {
            TaskUtil.RunAndForget(async () =>
            {
                var clip = await cache.LoadAsync(loader);
                PlayOneShot(clip, volume);
            });
        }

        public async Task<AudioClip> LoadAsync(ISoundResourceLoader loader)
        {
            return await cache.LoadAsync(loader);
        }

        public async Task PreloadAsync(ISoundResourceLoader loader)
        {
            await cache.LoadResourceAsync(loader);
        }

        public IEnumerator LoadOnFrame(ISoundResourceLoader loader)
        {
            yield return cache.LoadResourceOnFrame(loader);
        }

        /// <summary>
        /// A reused source is reset to the channel volume and has no clip, so nothing carries over
        /// from its previous controller.
        /// </summary>
        public AudioSource PopSourceFromPool()
        {
            var source = pool.Count > 0
                ? pool.Pop()
                : gameObject.AddComponent<AudioSource>();
            source.volume = SourceVolume;
            source.clip = null;
            return source;
        }

        /// <summary>
        /// Stops the source and clears its clip before pooling it; null is ignored.
        /// </summary>
        public void PushSourceFromPool(AudioSource source)
        {
            if (source != null)
            {
                if (source.isPlaying)
                {
                    source.Stop();
                }
                if (source.clip != null)
                {
                    source.clip = null;
                }
                pool.Push(source);
            }
        }

        /// <summary>
        /// Nothing plays until Play is called on the returned controller.
        /// </summary>
        public ISoundController MakeController(AudioClip clip, float volume = 1f)
        {
            var ctrl = new SoundController_(PopSourceFromPool(), clip, volume);
            newControllers.Add(ctrl);
            return ctrl;
        }

        public ISoundController MakeController()
        {
            var ctrl = new SoundController_(PopSourceFromPool(), null, 1f);
            newControllers.Add(ctrl);
            return ctrl;
        }

        public async Task<ISoundController> MakeControllerAsync(ISoundResourceLoader loader, float volume = 1f)
        {
            var clip = await cache.LoadAsync(loader);
            return MakeController(clip, volume);
        }

        /// <summary>
        /// These bulk calls reach the main source and only those controllers already moved into the
        /// active list.
        /// </summary>
        public void PlayAll()
        {
            MainAudioSource.Play();
            foreach (var ctrl in controllers)
            {
                ctrl.Play();
            }
        }

        public void PauseAll()
        {
            MainAudioSource.Pause();
            foreach (var ctrl in controllers)
            {
                ctrl.Pause();
            }
        }

        public void UnPauseAll()
        {
            MainAudioSource.UnPause();
            foreach (var ctrl in controllers)
            {
                ctrl.UnPause();
            }
        }

        public void StopAll()
        {
            MainAudioSource.Stop();
            mainVolumeScale = 1f;
            foreach (var ctrl in controllers)
            {
                ctrl.Stop();
            }
        }

        private void Update()
        {
            controllers.AddRange(newControllers);
            newControllers.Clear();
            foreach (var ctrl in controllers)
            {
                // Each controller applies any fade, sets its source volume to SourceVolume times
                // its own Volume, and marks itself completed when its source has stopped.
                ctrl?.Update(SourceVolume);
                if (ctrl.IsCompleted)
                {
                    // The source returns to the pool while the controller still references it. A
                    // completed controller's Play, Pause, UnPause and Stop do nothing, so it no
                    // longer drives the source.
                    PushSourceFromPool(ctrl.Source);
                    ctrl.Source.clip = null;
                }
            }
            controllers.RemoveAll(c => c.IsCompleted);
        }
    }
}
