/*
 * Holds the unit icon prefab and the rarity icon set for other code to read, and keeps finished
 * unit icon instances in a string-keyed dictionary for reuse. CacheIconInstance moves an icon
 * under this component's transform and records it under a key. TryGetIconInstance later looks the
 * icon up without removing it, so every caller asking with that key gets the same instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Gemini.Resource.Cache
{
    [Prefab(nameof(UnitIconResourceCache), true)]
    public class UnitIconResourceCache : SingletonMonoBehaviour<UnitIconResourceCache>
    {
        [SerializeField]
        private UnitIcon unitIconPrefab;

        /// <summary>
        /// ユニットアイコンの Prefab
        /// </summary>
        public UnitIcon UnitIconPrefab => unitIconPrefab;

        [SerializeField]
        private UnitRarityIconSet unitRarityIconSet;

        /// <summary>
        /// ユニットのレアリティアイコンセット
        /// </summary>
        public UnitRarityIconSet UnitRarityIconSet => unitRarityIconSet;

        /// <summary>
        /// 完成されたアイコン
        /// </summary>
        private Dictionary<string, UnitIcon> _iconInstanceCache { get; } = new Dictionary<string, UnitIcon>();

        /// <summary>
        /// キャッシュしているアイコンインスタンスの取得
        /// </summary>
        public bool TryGetIconInstance(string key, out UnitIcon unitIcon)
        {
            // A null key makes TryGetValue throw ArgumentNullException rather than return false.
            return this._iconInstanceCache.TryGetValue(key, out unitIcon);
        }

        /// <summary>
        /// アイコンインスタンスのキャッシュ
        /// </summary>
        public void CacheIconInstance(string key, UnitIcon unitIcon)
        {
            // The reparenting happens before Add. If the key is already present, Add throws
            // ArgumentException after the new icon has already moved under this transform, and the
            // earlier entry stays cached.
            unitIcon.transform.SetParent(transform);
            this._iconInstanceCache.Add(key, unitIcon);
        }
    }
}
