namespace Gemini.Config
{
    /// <summary>
    /// ログインボーナスの画像設定値を扱うクラス
    /// </summary>
    public static class LoginBonusImageConfig
    {
        /// <summary>
        /// テクスチャのキャッシュ容量
        /// </summary>
        public static int TextureCacheCapacity = 4;

        /// <summary>
        /// タイトル画像のアセットバンドル名を取得する
        /// </summary>
        /// <param name="imageName">画像名</param>
        /// <returns>アセットバンドル名</returns>
        public static string GetTitleAssetBundleName(string imageName)
        {
            // The bundle name is lower-cased, but the asset name below keeps imageName's case. A
            // null imageName throws here.
            return $"image/loginbonustitle/{imageName.ToLower()}.ab";
        }

        /// <summary>
        /// タイトル画像のファイル名を取得する
        /// </summary>
        /// <param name="imageName">画像名</param>
        /// <returns>ファイル名</returns>
        public static string GetTitleAssetName(string imageName)
        {
            // imageName must carry its own file extension, because none is added.
            return $"assets/image/loginbonustitle/{imageName}";
        }
    }
}
