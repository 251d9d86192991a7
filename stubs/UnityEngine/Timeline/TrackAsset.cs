// Stand-in for Unity's Timeline package (UnityEngine.Timeline): plain behaviour, nothing is played.
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public abstract class TrackAsset : PlayableAsset
    {
        private readonly List<TimelineClip> m_Clips = new List<TimelineClip>();

        public bool muted { get; set; }

        public IEnumerable<TimelineClip> GetClips()
        {
            return m_Clips;
        }

        /// <summary>A clip of the given asset, placed after the track's last clip.</summary>
        protected TimelineClip AddClip(Object asset, double duration)
        {
            double start = 0;
            foreach (var c in m_Clips) start = System.Math.Max(start, c.end);
            var clip = new TimelineClip { asset = asset, start = start, duration = duration, displayName = asset != null ? asset.name : string.Empty };
            m_Clips.Add(clip);
            return clip;
        }
    }

    public class TimelineClip
    {
        public Object asset { get; set; }
        public string displayName { get; set; }
        public double start { get; set; }
        public double duration { get; set; }

        public double end
        {
            get { return start + duration; }
        }
    }

    public class ControlTrack : TrackAsset
    {
    }

    public class ActivationTrack : TrackAsset
    {
    }

    public class AnimationTrack : TrackAsset
    {
    }

    public class AudioTrack : TrackAsset
    {
        /// <summary>A clip that plays the audio clip for its length.</summary>
        public TimelineClip CreateClip(AudioClip clip)
        {
            return AddClip(clip, clip != null ? clip.length : 0);
        }
    }

    /// <summary>A control clip's asset: the scene object it drives, by exposed name.</summary>
    public class ControlPlayableAsset : PlayableAsset
    {
        public ExposedReference<GameObject> sourceGameObject;
    }
}
