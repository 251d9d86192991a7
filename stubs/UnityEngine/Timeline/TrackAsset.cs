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
}
