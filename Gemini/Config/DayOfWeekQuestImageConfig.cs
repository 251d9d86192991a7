namespace Gemini.Config
{
    public static class DayOfWeekQuestImageConfig
    {
        // 1枚の画像に対するキャッシュの枚数
        public static int TextureCacheCapacity = 1;

        /// <summary>
        /// Both names lower-case assetPath; a null path throws.
        /// </summary>
        public static string GetAssetBundleName(string assetPath)
        {
            return "image/dayofweekquestimage/" + assetPath.ToLower() + ".ab";
        }

        public static string GetAssetName(string assetPath)
        {
            return "assets/image/dayofweekquestimage/" + assetPath.ToLower();
        }
    }
}
