namespace Gemini.Config
{
    /// <summary>
    /// アイテム一覧に必要な画像設定値を扱うクラス
    /// </summary>
    public static class ShopItemImageConfig
    {
        /// <summary>
        /// 画像のキャッシュ容量
        /// </summary>
        public static int TextureCacheCapacity = 100;

        /// <summary>
        /// 画像のアセットバンドル名を取得する
        /// </summary>
        /// <param name="resourceId">リソースID</param>
        /// <returns>アセットバンドル名</returns>
        public static string GetShopItemBundleName(string resourceId)
        {
            // The case of resourceId is kept; nothing is lower-cased.
            return $"image/shopitem/{resourceId}.ab";
        }

        /// <summary>
        /// 画像のファイル名を取得する
        /// </summary>
        /// <param name="resourceId">リソースID</param>
        /// <returns>ファイル名</returns>
        public static string GetShopItemAssetName(string resourceId)
        {
            // resourceId must include its file extension.
            return $"assets/image/shopitem/{resourceId}";
        }
    }
}
