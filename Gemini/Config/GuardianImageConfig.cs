/*
 * Builds bundle, asset and sprite names for a guardian's face, stand and repaint images. Each
 * image is stored as <id>/<id><suffix>.png under image/guardian, and the id keeps its given case.
 * The face sprite name is the id plus _face. Each of the three image kinds has its own cache
 * capacity field.
 */
namespace Gemini.Config {
    public static class GuardianImageConfig {
        public static int FaceTextureCacheCapacity = 0;
        public static int StandTextureCacheCapacity = 10;
        // 塗替え画像のキャッシュの枚数
        public static int StandTrimTextureCacheCapacity = 0;


        public static string GetFaceAssetBundleName(string iconResourceId) {
            return "image/guardian/" + iconResourceId + "/" + iconResourceId + "_face.png.ab";
        }

        public static string GetFaceAssetName(string iconResourceId) {
            return "assets/image/guardian/" + iconResourceId + "/" + iconResourceId + "_face.png";
        }

        public static string GetFaceSpriteName(string iconResourceId) {
            return iconResourceId + "_face";
        }

        public static string GetStandAssetBundleName(string iconResourceId) {
            return "image/guardian/" + iconResourceId + "/" + iconResourceId + "_stand.png.ab";
        }

        public static string GetStandAssetName(string iconResourceId) {
            return "assets/image/guardian/" + iconResourceId + "/" + iconResourceId + "_stand.png";
        }

        /// <summary>
        /// Repaint images use the _edit file suffix.
        /// </summary>
        public static string GetStandTrimAssetBundleName(string iconResourceId) {
            return "image/guardian/" + iconResourceId + "/" + iconResourceId + "_edit.png.ab";
        }

        public static string GetStandTrimAssetName(string iconResourceId) {
            return "assets/image/guardian/" + iconResourceId + "/" + iconResourceId + "_edit.png";
        }
    }
}
