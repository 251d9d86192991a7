/*
 * Builds asset bundle and asset names for battle map data and battle map images. The build
 * resources and the map resource are read from the same bundle, battlemap/<id>.ab, and differ only
 * in the asset inside it. Images come from a separate image/battlemap bundle per id, and every id
 * is used in its given case.
 */
namespace Gemini.Config
{
    public static class BattleMapResourceConfig {
        // 1枚の画像に対するキャッシュの枚数
        public static int ResourceCacheCapacity = 10;
        public static int ImageResourceCacheCapacity = 20;


        public static string GetBuildResourceAssetBundleName( string resourceId ) {
            return "battlemap/" + resourceId + ".ab";
        }
        public static string GetBuildResourceAssetName( string resourceId ) {
            return "assets/battlemap/" + resourceId + "/resources.asset";
        }

        public static string GetResourceAssetBundleName( string resourceId ) {
            return "battlemap/" + resourceId + ".ab";
        }
        public static string GetResourceAssetName( string resourceId ) {
            return "assets/battlemap/" + resourceId + "/map_resource.asset";
        }


        public static string GetImageAssetBundleName(string resourceId) {
            return "image/battlemap/" + resourceId + ".ab";
        }
        public static string GetImageAssetName(string resourceId) {
            return "assets/image/battlemap/" + resourceId;
        }
    }
}
