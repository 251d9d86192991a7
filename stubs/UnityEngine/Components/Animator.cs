// Stand-in for Unity's rendering/audio/animation/particle/camera components: state is kept, nothing is drawn or heard.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Keeps the parameters set on it, the state last played and the speed; plays no clip.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        private readonly HashSet<string> m_Triggers = new HashSet<string>();

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetFloat(string name, float value)
        {
            m_Floats[name] = value;
        }

        public float GetFloat(string name)
        {
            float value;
            return m_Floats.TryGetValue(name, out value) ? value : 0f;
        }

        public void SetBool(string name, bool value)
        {
            m_Bools[name] = value;
        }

        public bool GetBool(string name)
        {
            bool value;
            return m_Bools.TryGetValue(name, out value) && value;
        }

        public void SetTrigger(string name)
        {
            m_Triggers.Add(name);
        }

        /// <summary>The state last played on each layer and where in it (normalized time).</summary>
        private readonly Dictionary<int, KeyValuePair<string, float>> m_Playing = new Dictionary<int, KeyValuePair<string, float>>();

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            m_Playing[layer < 0 ? 0 : layer] = new KeyValuePair<string, float>(stateName, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
        }

        /// <summary>The clips playing on a layer: the controller's clip named as the state last played.</summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            KeyValuePair<string, float> playing;
            if (runtimeAnimatorController == null || !m_Playing.TryGetValue(layerIndex, out playing)) return new AnimatorClipInfo[0];
            foreach (var clip in runtimeAnimatorController.animationClips)
            {
                if (clip != null && clip.name == playing.Key) return new[] { new AnimatorClipInfo(clip, 1f) };
            }
            return new AnimatorClipInfo[0];
        }
    }
}
