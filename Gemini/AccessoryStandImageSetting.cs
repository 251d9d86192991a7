/*
 * Resolves where an accessory stand sprite lives in the asset bundles and passes that location to
 * the image manager for loading. CreateInstance returns the instance stored in the static cache
 * under the resource id when there is one, and otherwise a new ScriptableObject carrying that id.
 * The accessory image config derives the bundle and asset names from the id each time they are
 * asked for. LazyLoad gathers texture type, bundle and asset name and hands them, with the target
 * Image and callback, to the ImageManager singleton.
 */
using Gemini.Config;
using Gemini.Resource;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class AccessoryStandImageSetting : ImageSettingBase
    {
        [SerializeField]
        public string resourceId;

        AccessoryStandImageSetting() { }

        public static AccessoryStandImageSetting CreateInstance(string resourceId)
        {
            // A null or empty id yields a blank instance whose resourceId is never set, and the
            // cache is not consulted.
            if (string.IsNullOrEmpty(resourceId))
            {
                return ScriptableObject.CreateInstance<AccessoryStandImageSetting>();
            }
            AccessoryStandImageSetting cached = null;
            // A cache hit returns the stored object itself, so every caller that gets it shares
            // one instance.
            if (_cache.TryGetValue(resourceId, out cached))
            {
                return cached;
            }
            var instance = ScriptableObject.CreateInstance<AccessoryStandImageSetting>();
            instance.resourceId = resourceId;
            return instance;
        }

        protected override ImageManager.TextureType GetTextureType()
        {
            return ImageManager.TextureType.AccessoryStand;
        }

        protected override string GetAssetBundleName()
        {
            return AccessoryImageConfig.GetStandAssetBundleName(resourceId);
        }

        protected override string GetAssetName()
        {
            return AccessoryImageConfig.GetStandAssetName(resourceId);
        }

        public void LazyLoad(Image image, bool enableCache, Action<Image> callback)
        {
            try
            {
                var textureType = GetTextureType();
                var assetBundleName = GetAssetBundleName();
                var assetName = GetAssetName();
                SingletonMonoBehaviour<ImageManager>.Instance.LazyLoadSprite(image, assetBundleName, assetName, textureType, callback);
            }
            catch (Exception e)
            {
                // Any failure is logged and then rethrown unchanged, so callers still see the
                // exception.
                GeServerAgent.Utility.GeLogger.Error(e);
                throw;
            }
        }

        private static ObjectCache<string, AccessoryStandImageSetting> _cache = new ObjectCache<string, AccessoryStandImageSetting>(10);
    }
}
