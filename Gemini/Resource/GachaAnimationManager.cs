/*
 * Loads Timeline assets for gacha animations through the encrypted default loader. Assets are
 * cached by asset name, so `GetTimelineAsset` can return them synchronously afterwards. Callers
 * must finish `LoadTimelineAsset` for a name before `GetTimelineAsset` can find it.
 */
using Newtonsoft.Json;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Timeline;
using Gemini.Config;
using GeServerAgent.Utility;

namespace Gemini.Resource
{
    [Prefab("ResourceManager/GachaAnimationManager", true)]
    public class GachaAnimationManager : ManagerBase<GachaAnimationManager>
    {
        private ObjectCache<string, TimelineAsset> _cache = new ObjectCache<string, TimelineAsset>(SpriteAtlasConfig.SpriteAtlasCacheCapacity);

        protected override AssetBundleLoaderCore MyAssetBundleLoader
        {
            get { return AssetBundleLoader.Instance.LoaderForEncryptedDefault; }
        }

        public void Bind() { }

        public async Task<TimelineAsset> LoadTimelineAsset(string assetBundleName, string assetName)
        {
            TimelineAsset timelineAsset;
            // The key is the asset name alone, so two bundles holding the same asset name share
            // one cache entry.
            if (_cache.TryGetValue(assetName, out timelineAsset) && null != timelineAsset)
            {
                GeLogger.Debug("path:" + assetName + " is in cache");
                return timelineAsset;
            }

            timelineAsset = await LoadFromAssetBundle<TimelineAsset>(assetBundleName, assetName, true);
            // A null load is logged and not cached, so a later call retries the bundle.
            if (null == timelineAsset)
            {
                GeLogger.Warning("TimelineAsset:" + assetName + " is null...");
                return null;
            }
            _cache.Add(assetName, timelineAsset);

            return timelineAsset;
        }
        /// <summary>
        /// Only reads the cache; it returns null for any name whose `LoadTimelineAsset` has not yet
        /// succeeded.
        /// </summary>
        public TimelineAsset GetTimelineAsset(string assetName)
        {
            TimelineAsset value = null;
            if (_cache.TryGetValue(assetName, out value))
                return value;
            return null;
        }
    }
}
