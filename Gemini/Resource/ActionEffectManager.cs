
/*
 * Caches action-effect data loaded from asset bundles and loads one shared status-effect resource
 * on demand. LoadActionEffect checks the cache by asset name and loads from the bundle on a miss.
 * It then re-links shaders on every game object in the effect's tree and in each hit node's tree,
 * stores the result, and can unload the bundle. LoadStatusEffectResource shares one in-flight task
 * between overlapping callers and keeps the finished resource for later calls.
 */
namespace Gemini.Resource {
    
    using System;
    using UnityEngine;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Gemini.Config;

    /// <summary>
    /// AssetBundle内のエフェクトデータのキャッシュ&ロード状態を管理します
    /// </summary>
    [Prefab("ActionEffectManager", true)]
    public class ActionEffectManager : ManagerBase<ActionEffectManager>
    {
        /// <summary>
        /// Assigned only after LoadAsync completes, so a non-null value means the resource is fully
        /// loaded.
        /// </summary>
        private BattleStatusEffectResource statusEffectResource = null;

        /// <summary>
        /// Load shared by callers that arrive while it runs; cleared on failure so the next call
        /// starts a fresh load.
        /// </summary>
        private Task<BattleStatusEffectResource> statusEffectLoadTask = null;

        /// <summary>
        /// Bundles for this manager are resolved through the animation loader.
        /// </summary>
        protected override AssetBundleLoaderCore MyAssetBundleLoader => Resource.AssetBundleLoader.Instance.LoaderForAnimation;

        /// <summary>
        /// Created and loaded once; a failed load is tried again on the next call. Later calls return the same instance.
        /// </summary>
        public async Task<BattleStatusEffectResource> LoadStatusEffectResource()
        {
            if (statusEffectResource == null)
            {
                if (statusEffectLoadTask == null)
                    statusEffectLoadTask = LoadStatusEffectResourceCore();
                var task = statusEffectLoadTask;
                try
                {
                    await task;
                }
                catch
                {
                    // Only a caller whose task is still the stored one clears it; later catchers
                    // of the same failure see null and leave any newer load in place.
                    if (statusEffectLoadTask == task)
                        statusEffectLoadTask = null;
                    throw;
                }
            }
            return statusEffectResource;
        }

        private async Task<BattleStatusEffectResource> LoadStatusEffectResourceCore()
        {
            var resource = new BattleStatusEffectResource();
            await resource.LoadAsync();
            // Set after LoadAsync, so a failed load leaves statusEffectResource null and the next
            // call retries.
            statusEffectResource = resource;
            return resource;
        }

        /// <summary>
        /// レスポンスキャッシュ付きロード
        /// </summary>
        public async Task<ActionEffectData> LoadActionEffect(string assetBundleName, string assetName, bool unloadAssetBundle = false)
        {
            // The cache key is the asset name alone, so the same asset name in two bundles maps to
            // one entry.
            var cached = this.GetActionEffect(assetName);

            if(cached != null)
            {
                return cached;
            }

            var data   = await this.LoadFromAssetBundle<ActionEffectData>(assetBundleName, assetName);

            // A failed load is not cached, so the next call for this name tries the bundle again.
            if(data == null)
            {
                return null;
            }

            // Values from the main tree and from each hit node's tree are gathered so nested
            // effects get their shaders fixed too.
            List<ActionEffectData.Value> values = new List<ActionEffectData.Value>();

            values.AddRange(data.tree.Values);

            foreach (var res in data.HitNodeResources)
            {
                values.AddRange(res.data.tree.Values);
            }

            // Entries without a game object have nothing to re-link and are skipped.
            foreach (var v in values.Where(value => value.gameObject != null))
            {
                AssetBundleLoader.FixShaderLink(v.gameObject);
            }

            _cache.Add(assetName, data);

            // The bundle is unloaded only after shader links are fixed and the data is cached.
            if (unloadAssetBundle)
                UnloadAssetBundle(assetBundleName);

            return data;
        }

        public ActionEffectData GetActionEffect(string assetName)
        {
            ActionEffectData effect = null;
            
            if (!_cache.TryGetValue(assetName, out effect))
            {
                return null;
            }

            return effect;
        }

        private ObjectCache<string, ActionEffectData> _cache = new ObjectCache<string, ActionEffectData>(ActionEffectConfig.ActionEffectCacheCapacity);
    }
}
