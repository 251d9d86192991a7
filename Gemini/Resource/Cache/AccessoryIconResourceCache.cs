/*
 * Holds the accessory icon prefab and the rarity icon set assigned in the inspector. It also keeps
 * icon instances that were already built, stored by string key, so callers can look one up before
 * building another. Each cached instance is moved under this object's transform.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Gemini.Resource.Cache
{
    [Prefab("AccessoryIconResourceCache")]
    public class AccessoryIconResourceCache : SingletonMonoBehaviour<AccessoryIconResourceCache>
    {
        [SerializeField]
        private AccessoryIcon accessoryIconPrefab;
        public AccessoryIcon AccessoryIconPrefab => accessoryIconPrefab;

        [SerializeField]
        private AccessoryRarityIconSet accessoryRarityIconSet;
        public AccessoryRarityIconSet AccessoryRarityIconSet => accessoryRarityIconSet;

        private Dictionary<string, AccessoryIcon> _iconInstanceCache { get; } = new Dictionary<string, AccessoryIcon>();
        public bool TryGetIconInstance(string key, out AccessoryIcon icon)
        {
            return _iconInstanceCache.TryGetValue(key, out icon);
        }
        public void CacheIconInstance(string key, AccessoryIcon icon)
        {
            icon.transform.SetParent(transform);
            // Dictionary.Add throws on a duplicate key, so callers should check TryGetIconInstance
            // first.
            _iconInstanceCache.Add(key, icon);
        }
    }
}
