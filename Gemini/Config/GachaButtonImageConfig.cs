/*
 * Builds bundle and asset names for gacha button images under image/gachabutton, using the
 * resource id unchanged, and sets a cache capacity of 100.
 */
namespace Gemini.Config {
    public static class GachaButtonImageConfig {
        public static string GetGachaButtonBundleName(string resourceId) {
            return "image/gachabutton/" + resourceId + ".ab";
        }

        public static string GetGachaButtonAssetName(string resourceId) {
            return "assets/image/gachabutton/" + resourceId;
        }

        // 1枚の画像に対するキャッシュの枚数
        public static int TextureCacheCapacity = 100;
    }
}
