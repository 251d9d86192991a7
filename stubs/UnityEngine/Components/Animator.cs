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

        public void SetFloat(string name, float value)
        {
            m_Floats[name] = value;
        }

        public void SetBool(string name, bool value)
        {
            m_Bools[name] = value;
        }

        public void SetTrigger(string name)
        {
            m_Triggers.Add(name);
        }

        /// <summary>The state last played on each layer.</summary>
        private readonly Dictionary<int, string> m_Playing = new Dictionary<int, string>();

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            m_Playing[layer < 0 ? 0 : layer] = stateName;
        }

        /// <summary>The clip playing on a layer. No animator controller ships with the project, so it is a
        /// blank placeholder clip, named as the state last played, of no length.</summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            string state;
            m_Playing.TryGetValue(layerIndex, out state);
            return new[] { new AnimatorClipInfo(new AnimationClip { name = state ?? string.Empty }) };
        }
    }
}
