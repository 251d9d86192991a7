/*
 * Builds the lookup names for accessory images: a face sprite name from a resource id, and the
 * bundle and in-bundle asset paths for the stand image.
 */
namespace Gemini.Config
{
    public static class AccessoryImageConfig
    {
        // 1枚の画像に対するキャッシュの枚数
        public static int StandTextureCacheCapacity = 10;


        public static string GetFaceSpriteName(string resourceId)
        {
            return resourceId + "_face";
        }

        public static string GetStandAssetBundleName(string iconResourceId)
        {
            // For id "abc" this gives image/accessory/abc/abc_stand.png.ab, and the id keeps its
            // case.
            return "image/accessory/" + iconResourceId + "/" + iconResourceId + "_stand.png.ab";
        }

        public static string GetStandAssetName(string iconResourceId)
        {
            return "assets/image/accessory/" + iconResourceId + "/" + iconResourceId + "_stand.png";
        }
    }
}
