// Stand-in for Unity's Timeline package (UnityEngine.Timeline): plain behaviour, nothing is played.
namespace UnityEngine.Timeline
{
    public class AudioTrack : TrackAsset
    {
        /// <summary>A clip that plays the audio clip for its length.</summary>
        public TimelineClip CreateClip(AudioClip clip)
        {
            return AddClip(clip, clip != null ? clip.length : 0);
        }
    }
}
