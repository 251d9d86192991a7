/*
 * Holds the guardian icon prefab from the inspector and caches built icon instances by string key,
 * so a caller can reuse an instance instead of building a new one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Gemini.Resource.Cache
{
    [Prefab("GuardianIconResourceCache")]
    public class GuardianIconResourceCache : SingletonMonoBehaviour<GuardianIconResourceCache>
    {
        [SerializeField]
        private GuardianIcon guardianIconPrefab;
        public GuardianIcon GuardianIconPrefab => guardianIconPrefab;

        private Dictionary<string, GuardianIcon> _iconInstanceCache { get; } = new Dictionary<string, GuardianIcon>();
        public bool TryGetIconInstance(string key, out GuardianIcon icon)
        {
            return _iconInstanceCache.TryGetValue(key, out icon);
        }
        public void CacheIconInstance(string key, GuardianIcon icon)
        {
            icon.transform.SetParent(transform);
            // Reparenting happens before Add, so a duplicate key still moves the icon under this
            // object even though Add then throws.
            _iconInstanceCache.Add(key, icon);
        }
    }
}
