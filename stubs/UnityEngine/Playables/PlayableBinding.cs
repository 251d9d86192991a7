// Stand-in for Unity's UnityEngine.Playables: plain behaviour, state is kept, nothing is played.
namespace UnityEngine.Playables
{
    /// <summary>One output of a playable asset: the track it comes from and its name.</summary>
    public struct PlayableBinding
    {

        public Object sourceObject { get; }
        public string streamName { get; }
    }
}
