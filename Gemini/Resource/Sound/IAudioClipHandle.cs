/*
 * Pairs an AudioClip with an IsLoaded flag for its loading state.
 */
using UnityEngine;

namespace Gemini.Resource.Sound
{
    public interface IAudioClipHandle
    {
        AudioClip Clip { get; }
        bool IsLoaded { get; }
    }
}
