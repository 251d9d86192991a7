/*
 * Builds bundle and asset names for the _adv variant of an image by lowercasing the image path and
 * appending _adv.png, so a null path throws.
 */
namespace Gemini.Config
{
    public static class ExtraAdvFaceImageConfig
    {
        // 1枚の画像に対するキャッシュの枚数
        public static int TextureCacheCapacity = 1;

        public static string GetAssetBundleName(string imagePath)
        {
            return "image/" + imagePath.ToLower() + "_adv.png.ab";
        }

        public static string GetAssetName(string imagePath)
        {
            return "assets/image/" + imagePath.ToLower() + "_adv.png";
        }
    }
}
