// Stand-in for Unity's UnityEngine.Playables: plain behaviour, state is kept, nothing is played.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public abstract class PlayableAsset : ScriptableObject
    {
        public virtual double duration
        {
            get { return 0; }
        }

        public virtual IEnumerable<PlayableBinding> outputs
        {
            get { yield break; }
        }
    }
}
