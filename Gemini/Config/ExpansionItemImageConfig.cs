/*
 * Builds bundle and asset names for expansion item images from a resource id used as given, and
 * derives a sprite name from the same id.
 */
using System;

namespace Gemini.Config
{
    public static class ExpansionItemImageConfig
    {
        // 1枚の画像に対するキャッシュの枚数
        public static int TextureCacheCapacity = 30;

        public static string GetExpansionItemBundleName(string resourceId)
        {
            return "image/expansionitem/" + resourceId + ".ab";
        }

        public static string GetExpansionItemAssetName(string resourceId)
        {
            return "assets/image/expansionitem/" + resourceId;
        }

        public static string GetSpriteName(string resourceId)
        {
            if (String.IsNullOrEmpty(resourceId)) { return String.Empty; }
            // Example: "exp01.png" gives "exp01". Replace drops every ".png", not only a trailing
            // one, and null or empty returns an empty string.
            if (resourceId.Contains(".png"))
            {
                return resourceId.Replace(".png", String.Empty);
            }
            return resourceId;
        }
    }
}
