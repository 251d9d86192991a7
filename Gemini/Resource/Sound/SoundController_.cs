/*
 * Wraps one pooled AudioSource with play state, a completion event and a timed volume ramp. The
 * owning SoundComponent calls Update every frame with the channel volume. Update detects when the
 * source has stopped, advances any ramp, writes the combined volume to the source and raises
 * OnUpdate with playback time and clip length. Once IsCompleted is set, Play, Pause, UnPause and
 * Stop no longer touch the source.
 */
using System;
using UnityEngine;

namespace Gemini.Resource.Sound
{
    internal class SoundController_ : ISoundController
    {
        public AudioSource Source { get; }
        /// <summary>
        /// Multiplied by the channel volume in Update before it reaches the source, so setting it
        /// has no audible effect until the next Update.
        /// </summary>
        public float Volume { get; set; }
        public bool Loop
        {
            get { return Source.loop; }
            set { Source.loop = value; }
        }
        public bool IsPlaying { get; private set; }
        public bool IsCompleted { get; private set; }
        /// <summary>
        /// When false, Pause and Stop are ignored; Abort still stops the source.
        /// </summary>
        public bool Stoppable { get; set; } = true;
        public event Action<float, float> OnUpdate;
        public event Action OnCompleted;

        private float changeVolumeValue = 1f;
        private float changeVolumeTime;
        private float changeVolumeTimeLength;

        private Action<float, float> onVolumeChanged;

        public SoundController_(AudioSource source, AudioClip clip, float volume)
        {
            Source = source;
            Source.clip = clip;
            Loop = false;
            IsPlaying = false;
            IsCompleted = false;
            Volume = volume;
        }

        public void Initialize(AudioClip clip, float volume = 1f)
        {
            Source.clip = clip;
            Loop = false;
            IsPlaying = false;
            IsCompleted = false;
            Volume = volume;

            changeVolumeTime = 0f;
            changeVolumeValue = 1f;
            changeVolumeTimeLength = 0f;

            onVolumeChanged = null;

            OnUpdate = null;
            OnCompleted = null;

            Stoppable = true;
        }

        public void Play()
        {
            if (!IsPlaying && !IsCompleted)
            {
                Source.Play();
                IsPlaying = true;
            }
        }

        public void Pause()
        {
            if (IsPlaying && !IsCompleted && Stoppable)
            {
                Source.Pause();
                IsPlaying = false;
            }
        }

        public void UnPause()
        {
            if (!IsCompleted)
            {
                Source.UnPause();
                // IsPlaying follows the source, so unpausing a source that was never started
                // leaves it false.
                IsPlaying = Source.isPlaying;
            }
        }

        /// <summary>
        /// Marks completion and raises OnCompleted once; later calls do nothing.
        /// </summary>
        public void Stop()
        {
            if (!IsCompleted && Stoppable)
            {
                Source.Stop();
                IsPlaying = false;
                IsCompleted = true;

                OnCompleted?.Invoke();
            }
        }

        /// <summary>
        /// 強制的に中断（OnCompletedは呼ばれない）
        /// </summary>
        public void Abort()
        {
            if (!IsCompleted)
            {
                Source.Stop();
                IsPlaying = false;
                IsCompleted = true;
            }
        }

        /// <summary>
        /// A new call replaces any ramp in progress and its callback. A time of 0 or less sets the
        /// volume at once and reports progress 1.
        /// </summary>
        public void ChangeVolume(float volume, float time, Action<float, float> onVolumeChanged = null)
        {
            changeVolumeTime = 0f;
            changeVolumeTimeLength = time;
            changeVolumeValue = volume;
            this.onVolumeChanged = onVolumeChanged;

            if (changeVolumeTimeLength <= 0f)
            {
                Volume = volume;
                onVolumeChanged?.Invoke(Volume, 1f);
            }
        }

        public void Update(float sourceVolume)
        {
            // Paused or unstarted controllers are skipped, so a paused source is not mistaken for
            // a finished one.
            if (!IsPlaying) return;

            // A source that stopped on its own, such as a non-looping clip reaching its end,
            // completes the controller and raises OnCompleted.
            if (!Source.isPlaying)
            {
                IsPlaying = false;
                IsCompleted = true;

                OnCompleted?.Invoke();

                return;
            }

            if (changeVolumeTimeLength > 0f)
            {
                float tickTime = Time.unscaledDeltaTime;
                // The tick that would reach or pass the ramp length snaps to the target and ends
                // the ramp.
                if (changeVolumeTime + tickTime >= changeVolumeTimeLength)
                {
                    Volume = changeVolumeValue;
                    changeVolumeTimeLength = 0f;
                }
                else
                {
                    // The lerp fraction is the tick divided by the time remaining, which gives a
                    // linear ramp. Going from 0 to 1 over 2 s with 0.5 s ticks, the first tick
                    // gives Lerp(0, 1, 0.5/2) = 0.25 and the next gives Lerp(0.25, 1, 0.5/1.5) =
                    // 0.5.
                    Volume = Mathf.Lerp(Volume, changeVolumeValue, tickTime / (changeVolumeTimeLength - changeVolumeTime));
                    changeVolumeTime += tickTime;
                }
                onVolumeChanged?.Invoke(Volume, Mathf.Clamp(changeVolumeTime / changeVolumeTimeLength, 0f, 1f));
            }
            Source.volume = sourceVolume * Volume;

            OnUpdate?.Invoke(Source.time, Source.clip.length);
        }
    }
}
