// Stand-in for Unity's Timeline package (UnityEngine.Timeline): plain behaviour, nothing is played.
namespace UnityEngine.Timeline
{
    public class ControlTrack : TrackAsset
    {
    }
}
