/*
 * Builds bundle and asset names for facility images under image/facility, using the resource id
 * unchanged, and sets their texture cache capacity.
 */
namespace Gemini.Config
{
    public static class FacilityImageConfig
    {
        public static string GetAssetBundleName(string resourceId)
        {
            return "image/facility/" + resourceId + ".ab";
        }

        public static string GetAssetName(string resourceId)
        {
            return "assets/image/facility/" + resourceId;
        }

        // 1枚の画像に対するキャッシュの枚数
        public static int TextureCacheCapacity = 100;
    }
}
