/*
 * Builds bundle and asset names for the _face.png variant of an image under image/, lowercasing
 * the path, so "Chara/A01" gives image/chara/a01_face.png.ab.
 */
namespace Gemini.Config
{
    public class ExtraFaceImageConfig
    {
        // 1枚の画像に対するキャッシュの枚数
        public static int ExtraTextureCacheCapacity = 10;

        public static string GetExtraAssetBundleName(string imagePath)
        {
            return "image/" + imagePath.ToLower() + "_face.png.ab";
        }

        public static string GetExtraAssetName(string imagePath)
        {
            return "assets/image/" + imagePath.ToLower() + "_face.png";
        }

    }
}
