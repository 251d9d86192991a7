/*
 * Builds bundle and asset names for home event icons inside a caller-given subdirectory; only the
 * asset path is lowercased, so the subdirectory keeps its case.
 */
namespace Gemini.Config
{
    public static class HomeEventIconImageConfig
    {
        public static string GetAssetBundleName(string assetPath, string subDirectory)
        {
            return "image/homeeventicon/" + subDirectory + "/" + assetPath.ToLower() + ".ab";
        }

        public static string GetAssetName(string assetPath, string subDirectory)
        {
            return "assets/image/homeeventicon/" + subDirectory + "/" + assetPath.ToLower();
        }

        public static int TextureCacheCapacity = 3;
    }
}
