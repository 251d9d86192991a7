// Stand-in for Unity's Timeline package (UnityEngine.Timeline): plain behaviour, nothing is played.
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    /// <summary>A time line asset. None ships with the project, so a loaded one is blank: no tracks, no length.</summary>
    public class TimelineAsset : PlayableAsset
    {
    }
}
