/*
 * Builds bundle and asset names for background images, lowercasing the given path in both so
 * mixed-case input maps to one name.
 */
namespace Gemini.Config
{
    public static class BackgroundImageConfig
    {
        // 1枚の画像に対するキャッシュの枚数
        public static int TextureCacheCapacity = 3;

        public static string GetAssetBundleName(string assetPath)
        {
            return "image/bg/" + assetPath.ToLower() + ".ab";
        }

        public static string GetAssetName(string assetPath)
        {
            return "assets/image/bg/" + assetPath.ToLower();
        }
    }
}
