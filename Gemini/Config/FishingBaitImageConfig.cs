/*
 * Builds bundle and asset names for fishing bait images and derives a sprite name by stripping
 * ".png" from the resource id.
 */
using System;

namespace Gemini.Config
{
    public static class FishingBaitImageConfig
    {
        // 1枚の画像に対するキャッシュの枚数
        public static int FishingBaitTextureCacheCapacity = 30;

        public static string GetFishingBaitBundleName(string resourceId)
        {
            return string.Format("image/fishingbait/{0}.ab", resourceId);
        }

        public static string GetFishingBaitAssetName(string resourceId)
        {
            return string.Format("assets/image/fishingbait/{0}", resourceId);
        }

        public static string GetSpriteName(string resourceId)
        {
            if (String.IsNullOrEmpty(resourceId)) { return String.Empty; }
            // A null or empty id returns an empty string. Otherwise every ".png" is removed, so
            // "bait01.png" becomes "bait01".
            if (resourceId.Contains(".png"))
            {
                return resourceId.Replace(".png", String.Empty);
            }
            return resourceId;
        }
    }
}
