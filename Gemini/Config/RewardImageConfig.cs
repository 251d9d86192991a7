namespace Gemini.Config
{
    /// <summary>
    /// 報酬回収用の画像設定値を扱うクラス
    /// </summary>
    public static class RewardImageConfig
    {
        /// <summary>
        /// アセットバンドルのキャッシュ容量
        /// </summary>
        public static int TextureCacheCapacity = 30;

        /// <summary>
        /// 報酬回収用のアセットバンドル名を取得する
        /// </summary>
        /// <param name="resourceId">リソースID</param>
        /// <returns>アセットバンドル名</returns>
        public static string GetAssetBundleName(string resourceId)
        {
            // resourceId is used as given, with no lower-casing.
            return $"image/reward/{resourceId}.ab";
        }

        /// <summary>
        /// 報酬回収用のファイル名を取得する
        /// </summary>
        /// <param name="resourceId">リソースID</param>
        /// <returns>ファイル名</returns>
        public static string GetAssetName(string resourceId)
        {
            // resourceId must include its file extension, because none is added.
            return $"assets/image/reward/{resourceId}";
        }
    }
}
