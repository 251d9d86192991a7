namespace Gemini.Config
{
    /// <summary>
    /// ログインポップアップの画像設定値を扱うクラス
    /// </summary>
    public static class LoginPopupImageConfig
    {
        /// <summary>
        /// テクスチャのキャッシュ容量
        /// </summary>
        public static int TextureCacheCapacity = 10;

        /// <summary>
        /// ログインポップアップ画像用のアセットバンドル名を取得する
        /// </summary>
        /// <param name="imageName">画像名</param>
        /// <returns>アセットバンドル名</returns>
        public static string GetAssetBundleName(string imageName)
        {
            // The bundle name is lower-cased while the asset name below is not, so the same
            // imageName produces differently cased paths.
            return $"image/loginpopup/{imageName.ToLower()}.ab";
        }

        /// <summary>
        /// 画像のファイル名を取得する
        /// </summary>
        /// <param name="imageName">画像名</param>
        /// <returns>ファイル名</returns>
        public static string GetAssetName(string imageName)
        {
            // imageName is appended as given, so it must include its extension.
            return "assets/image/loginpopup/" + imageName;
        }

        /// <summary>
        /// 画像のURLを取得する
        /// </summary>
        /// <param name="imageName">画像名</param>
        /// <returns>画像のURL</returns>
        public static string GetUri(string imageName)
        {
            // The CDN URL keeps imageName's case and uses a "LoginPopup" folder capitalised
            // differently from the bundle path.
            return AssetBundleConfig.GetCdnRoot() + "/public/original_assets/image/LoginPopup/" + imageName;
        }
    }
}
