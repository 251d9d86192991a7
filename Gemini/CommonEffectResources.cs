using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// The effects every scene shares, by kind: the world plays the one of a kind on request.
    /// </summary>
    public class CommonEffectResources : ScriptableObject
    {
        [System.Serializable]
        public class Entry
        {
            public CommonEffectType type;
            public ActionEffectData data;
        }

        [SerializeField] private List<Entry> effects = new List<Entry>();

        /// <summary>The effect of the kind; null when the list has none.</summary>
        public ActionEffectData FindData(CommonEffectType type) =>
            effects.FirstOrDefault(e => e.type == type)?.data;
    }
}
