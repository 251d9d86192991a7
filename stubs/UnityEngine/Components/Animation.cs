// Stand-in for Unity's rendering/audio/animation/particle/camera components: state is kept, nothing is drawn or heard.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>The legacy animation component: keeps its clip states, each with its speed; plays nothing.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> m_States = new List<AnimationState>();

        public IEnumerator GetEnumerator()
        {
            return m_States.GetEnumerator();
        }
    }
}
