/*
 * Formats bundle and asset names for facility icons from a resource id kept in its given case, and
 * sets a texture cache capacity of 100.
 */
namespace Gemini.Config
{
    public static class FacilityIconImageConfig
    {
        public static string GetAssetBundleName(string resourceId)
        {
            return string.Format("image/facilityicon/{0}.ab", resourceId);
        }

        public static string GetAssetName(string resourceId)
        {
            return string.Format("assets/image/facilityicon/{0}", resourceId);
        }

        // 1枚の画像に対するキャッシュの枚数
        public static int TextureCacheCapacity = 100;
    }
}
