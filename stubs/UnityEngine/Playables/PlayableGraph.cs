// Stand-in for Unity's UnityEngine.Playables: plain behaviour, state is kept, nothing is played.
namespace UnityEngine.Playables
{
    /// <summary>The graph a director plays; valid while the director plays.</summary>
    public struct PlayableGraph
    {
        private readonly bool m_Valid;

        internal PlayableGraph(bool valid)
        {
            m_Valid = valid;
        }

        public bool IsValid()
        {
            return m_Valid;
        }
    }
}
