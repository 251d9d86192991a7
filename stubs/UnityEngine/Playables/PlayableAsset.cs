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

    /// <summary>One output of a playable asset: the track it comes from and its name.</summary>
    public struct PlayableBinding
    {
        internal PlayableBinding(Object sourceObject, string streamName)
        {
            this.sourceObject = sourceObject;
            this.streamName = streamName;
        }

        public Object sourceObject { get; }
        public string streamName { get; }
    }

    /// <summary>A component a control track drives: told when its clip starts and stops, and the clip's time.</summary>
    public interface ITimeControl
    {
        void SetTime(double time);
        void OnControlTimeStart();
        void OnControlTimeStop();
    }
}
