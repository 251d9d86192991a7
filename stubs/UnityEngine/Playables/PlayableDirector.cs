// Stand-in for Unity's UnityEngine.Playables: plain behaviour, state is kept, nothing is played.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    /// <summary>Plays a playable asset's time line: after Play its time runs with the game's time until the
    /// asset's duration, then it stops. Bindings and references are kept; no track is evaluated.</summary>
    public class PlayableDirector : Behaviour
    {
        private static readonly List<PlayableDirector> s_Playing = new List<PlayableDirector>();

        static PlayableDirector()
        {
            EngineLoop.Updated += AdvanceAll;
        }

        private readonly Dictionary<Object, Object> m_Bindings = new Dictionary<Object, Object>();
        private readonly Dictionary<PropertyName, Object> m_References = new Dictionary<PropertyName, Object>();
        private bool m_GraphValid;
        private bool m_Paused;

        public PlayableAsset playableAsset { get; set; }
        public double time { get; set; }

        public PlayableGraph playableGraph
        {
            get { return new PlayableGraph(m_GraphValid); }
        }

        public void Play()
        {
            m_GraphValid = true;
            m_Paused = false;
            if (!s_Playing.Contains(this)) s_Playing.Add(this);
        }

        public void Pause()
        {
            m_Paused = true;
        }

        public void Resume()
        {
            m_Paused = false;
        }

        public void Stop()
        {
            m_GraphValid = false;
            m_Paused = false;
            time = 0;
            s_Playing.Remove(this);
        }

        public void SetGenericBinding(Object key, Object value)
        {
            m_Bindings[key] = value;
        }

        public void SetReferenceValue(PropertyName id, Object value)
        {
            m_References[id] = value;
        }

        private static void AdvanceAll()
        {
            foreach (var director in s_Playing.ToArray())
            {
                if (director == null)
                {
                    s_Playing.Remove(director);
                    continue;
                }
                if (director.m_Paused || !director.isActiveAndEnabled) continue;
                director.time += Time.deltaTime;
                double duration = director.playableAsset != null ? director.playableAsset.duration : 0;
                if (director.time >= duration) director.Stop();
            }
        }
    }
}
