namespace Gemini.Config
{
    /// <summary>
    /// クエストマップ画像設定値を扱うクラス
    /// </summary>
    public static class QuestMapAnimationConfig
    {
        /// <summary>
        /// スパインアニメーションのキャッシュ容量
        /// </summary>
        public static int SpineAnimationCacheCapacity = 20;

        /// <summary>
        /// スパインアニメーションのアセットバンドル名を取得する
        /// </summary>
        /// <param name="resourceId">リソースID</param>
        /// <returns>アセットバンドル名</returns>
        public static string GetSpineAnimationAssetBundleName(string resourceId)
        {
            // The bundle is named after resourceId alone, while the asset name below adds a folder
            // and a "_SkeletonData.asset" suffix.
            return $"animation/spine/questmap/{resourceId}.ab";
        }

        /// <summary>
        /// スパインアニメーションのファイル名を取得する
        /// </summary>
        /// <param name="resourceId">リソースID</param>
        /// <returns>ファイル名</returns>
        public static string GetSpineAnimationAssetName(string resourceId)
        {
            // Example: "abc" gives "assets/animation/spine/questmap/abc/abc_SkeletonData.asset".
            return $"assets/animation/spine/questmap/{resourceId}/{resourceId}_SkeletonData.asset";
        }
    }
}
