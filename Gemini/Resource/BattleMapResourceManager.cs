/*
 * Loads battle-map assets from asset bundles and keeps them in three capacity-bounded caches:
 * resource data, build resources and monster battle sprites. Resource data is keyed by bundle
 * name, and callers get `Instantiate` copies. Build resources are keyed by bundle name and shared
 * as loaded. Monster sprites are keyed by asset name and come from the animation loader. Map
 * images are handed to `ImageManager` under its `BattleMap` cache. Event actions are loaded once
 * through `LoadEventAction` and kept in `EventActions`.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.U2D;
using GeServerAgent.Utility;
using Gemini.Config;

namespace Gemini.Resource
{
    [Prefab("BattleMapResourceManager", true)]
    public class BattleMapResourceManager : ManagerBase<BattleMapResourceManager>
    {
        [SerializeField]
        private BattleMapEventResourceData defaultEventResourceData;

        [SerializeField]
        private SpriteAtlas eventSpriteAtlas;

        /// <summary>
        /// Read only by `LoadEventAction`; until that completes, `EventActions` stays null.
        /// </summary>
        [SerializeField]
        private BattleMapEventActionResource eventActionResource;

        /// <summary>
        /// キャッシュ
        /// </summary>
        private ObjectCache<string, BattleMapBuildResource> _cache = new ObjectCache<string, BattleMapBuildResource>(BattleMapResourceConfig.ResourceCacheCapacity);
        /// <summary>
        /// Holds copies made with `Object.Instantiate`, keyed by asset bundle name rather than
        /// asset name.
        /// </summary>
        private ObjectCache<string, BattleMapResourceData> _resourceCache = new ObjectCache<string, BattleMapResourceData>(BattleMapResourceConfig.ResourceCacheCapacity);
        /// <summary>
        /// Keyed by asset name, not bundle name; its values are instantiated copies of the loaded
        /// sprites.
        /// </summary>
        private ObjectCache<string, Sprite> _monsterSpriteCache = new ObjectCache<string, Sprite>(MonsterImageConfig.BattleTextureCacheCapacity);

        protected override AssetBundleLoaderCore MyAssetBundleLoader
        {
            get { return AssetBundleLoader.Instance.LoaderForDefault; }
        }

        /// <summary>
        /// Monster sprites load through this loader instead of `MyAssetBundleLoader`, which the
        /// resource and build loads use.
        /// </summary>
        private AssetBundleLoaderCore LoaderForAnimation
        {
            get { return AssetBundleLoader.Instance.LoaderForAnimation; }
        }

        /// <summary>
        /// 本来はPrefabで登録するのが良いが、Addresableの問題で仕方なし。
        /// </summary>
        public BattleMapEventResourceData DefaultEventResourceData
        {
            get { return defaultEventResourceData; }
        }

        public SpriteAtlas EventSpriteAtlas
        {
            get { return eventSpriteAtlas; }
        }

        public System.Collections.Generic.List<BattleMapEventAction> EventActions { get; private set; }

        /// <summary>
        /// Caching happens in `ImageManager`'s `BattleMap` cache, not in this class's caches.
        /// </summary>
        public async Task<Sprite> LoadSpriteAsync(string resourceId)
        {
            string assetBundleName = BattleMapResourceConfig.GetImageAssetBundleName(resourceId);
            string assetName = BattleMapResourceConfig.GetImageAssetName(resourceId);
            return await ImageManager.Instance.LoadSprite(assetBundleName, assetName, true, ImageManager.TextureType.BattleMap);
        }

        /// <summary>
        /// After the first load finishes, the null check turns later calls into no-ops, so the
        /// actions are read once per manager instance.
        /// </summary>
        public async Task LoadEventAction()
        {
            if (EventActions == null)
            {
                EventActions = await eventActionResource.LoadAsync();
            }
        }

        /// <summary>
        /// `cached` only decides whether a miss is stored; the cache is looked up on every call
        /// either way.
        /// </summary>
        public async Task<BattleMapResourceData> LoadResourceDataAsync(string resourceId, bool cached = false)
        {
            string abName = BattleMapResourceConfig.GetResourceAssetBundleName(resourceId);
            string name = BattleMapResourceConfig.GetResourceAssetName(resourceId);

            // キャッシュチェック
            BattleMapResourceData resourceData;
            // A hit returns a fresh copy each time, so edits by the caller never reach the cached
            // object.
            if (_resourceCache.TryGetValue(abName, out resourceData) && resourceData != null)
            {
                return UnityEngine.Object.Instantiate(resourceData);
            }

            resourceData = await LoadFromAssetBundle<BattleMapResourceData>(abName, name);
            // The copy is made before the bundle is unloaded below; a null load gives a null
            // result.
            BattleMapResourceData copy = resourceData != null ? Object.Instantiate(resourceData) : null;

            // The copy stored here is the same object returned to this first caller, so that
            // caller's edits show up in the cached value.
            if(resourceData != null && cached)
            {
                _resourceCache.Add(abName, copy);
            }

            // Runs on every miss, whether or not anything was loaded or cached.
            UnloadAssetBundle(abName, true);

            return copy;
        }

        public async Task<BattleMapBuildResource> LoadBuildResourceAsync(string resourceId)
        {
            string abName = BattleMapResourceConfig.GetBuildResourceAssetBundleName(resourceId);
            string name = BattleMapResourceConfig.GetBuildResourceAssetName(resourceId);

            // キャッシュチェック
            BattleMapBuildResource resData = null;
            // Unlike resource data, a hit returns the shared cached instance itself, not a copy.
            if (_cache.TryGetValue(abName, out resData) && resData != null)
            {
                return resData;
            }

            resData = await LoadFromAssetBundle<BattleMapBuildResource>(abName, name);
            if (resData != null)
            {
                // Settings are reset once, before caching, so every later hit gets an
                // already-reset resource.
                resData.ResetSpriteSettings();
                _cache.Add(abName, resData);
            }

            // ビルド資源はキャッシュ済のため、 cache=true に
            UnloadAssetBundle(abName, true);

            return resData;
        }

        public async Task<Sprite> LoadMonsterSprite(string resourceId, long monsterId)
        {
            // With no resource id, the monster id becomes the key; for example, monsterId 1024
            // gives "1024".
            if (string.IsNullOrEmpty(resourceId))
            {
                resourceId = monsterId.ToString();
            }
            // バトル用画像のボトムバーに合わせるため、Stand画像のBattleを使用する
            string assetBundleName = MonsterImageConfig.GetBattleAssetBundleName(resourceId);
            string assetName = MonsterImageConfig.GetBattleAssetName(resourceId);
            // If the config yields no bundle or asset name, null is returned without touching the
            // loader or cache.
            if (string.IsNullOrEmpty(assetBundleName) || string.IsNullOrEmpty(assetName))
            {
                return null;
            }

            Sprite stand;
            // A hit returns the same cached sprite every time.
            if (_monsterSpriteCache.TryGetValue(assetName, out stand))
            {
                return stand;
            }

            stand = await LoaderForAnimation.LoadAsset<Sprite>(assetBundleName, assetName, true);
            // A null load is not cached, so a later call for the same asset tries the loader
            // again.
            if (stand != null)
            {
                stand = UnityEngine.Object.Instantiate(stand);
                _monsterSpriteCache.Add(assetName, stand);
            }

            return stand;
        }
    }
}
