/*
 * Builds bundle and asset names for the _icon.png variant of an image, lowercasing the path; the
 * asset name is the bundle name prefixed with assets/ and without .ab.
 */
namespace Gemini.Config
{
    public class ExtraIconImageConfig
    {
        // 1枚の画像に対するキャッシュの枚数
        public static int ExtraTextureCacheCapacity = 10;

        public static string GetExtraAssetBundleName(string imagePath)
        {
            return "image/" + imagePath.ToLower() + "_icon.png.ab";
        }

        public static string GetExtraAssetName(string imagePath)
        {
            return "assets/image/" + imagePath.ToLower() + "_icon.png";
        }

    }
}
