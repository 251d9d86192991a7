/*
 * Builds gacha timeline names: the bundle varies with path, but GetTimelineAssetAssetName ignores
 * path and always returns one fixed asset name.
 */
namespace Gemini.Config {
    public static class GachaAnimationConfig {
        public static int TimelineAssetCacheCapacity = 0;

        public static string GetTimelineAssetAssetBundleName(string path) {
            return "gacha_animation/" + path + ".ab";
        }

        public static string GetTimelineAssetAssetName(string path) {
            return "assets/gachaanimation/prefabs/gacha_timeline.playable";
        }
    }
}
