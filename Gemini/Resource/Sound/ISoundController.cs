/*
 * Contract for controlling one AudioSource: set up with a clip and an optional volume that
 * defaults to 1, then play, pause, resume, stop or abort, and change volume over a time. Events
 * report updates as two floats and signal completion.
 */
using System;
using UnityEngine;

namespace Gemini.Resource.Sound
{
    public interface ISoundController
    {
        AudioSource Source { get; }
        bool IsPlaying { get; }
        bool IsCompleted { get; }
        bool Stoppable { get; set; }
        float Volume { get; set; }
        bool Loop { get; set; }

        event Action<float, float> OnUpdate;
        event Action OnCompleted;

        void Initialize(AudioClip clip, float volume = 1F);
        void Play();
        void Pause();
        void UnPause();
        void Stop();
        void Abort();
        void ChangeVolume(float volume, float time, Action<float, float> onVolumeChanged = null);
    }
}
