namespace Gemini.Config
{
    /// <summary>
    /// クエストマップ画像設定値を扱うクラス
    /// </summary>
    public static class QuestMapImageConfig
    {
        /// <summary>
        /// テクスチャ画像のキャッシュ容量
        /// </summary>
        public static int TextureCacheCapacity = 100;

        /// <summary>
        /// テクスチャ画像のアセットバンドル名を取得する
        /// </summary>
        /// <param name="resourceId">リソースID</param>
        /// <returns>アセットバンドル名</returns>
        public static string GetQuestMapBundleName(string resourceId)
        {
            // resourceId is not lower-cased here, so it must already match the bundle's case.
            return $"image/questmap/{resourceId}.ab";
        }

        /// <summary>
        /// テクスチャ画像のアセット名を取得する
        /// </summary>
        /// <param name="resourceId">リソースID</param>
        /// <returns>アセット名</returns>
        public static string GetQuestMapAssetName(string resourceId)
        {
            // No extension is added, so resourceId must carry one.
            return $"assets/image/questmap/{resourceId}";
        }
    }
}
