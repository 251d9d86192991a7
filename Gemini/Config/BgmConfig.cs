/*
 * Builds names for background music clips: the bundle name lowercases the path, while the asset
 * name under assets/audio/BGM keeps its case.
 */
namespace Gemini.Config
{
    public static class BgmConfig
    {
        public static int AudioClipCacheCapacity = 3;

        public static string GetAssetBundleName(string assetPath)
        {
            return "bgm/" + assetPath.ToLower() + ".ab";
        }

        public static string GetAssetName(string assetPath)
        {
            return "assets/audio/BGM/" + assetPath;
        }
    }
}
