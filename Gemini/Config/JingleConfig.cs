namespace Gemini.Config
{
    /// <summary>
    /// ジングル設定値を扱うクラス
    /// </summary>
    public static class JingleConfig
    {
        /// <summary>
        /// ジングル用のアセットバンドル名を取得する
        /// </summary>
        /// <param name="assetPath">アセットバンドルにするアセットのパス。Web側のファイルの場所で指定すると良い</param>
        /// <returns>アセットバンドル名</returns>
        public static string GetAssetBundleName(string assetPath)
        {
            // Only the bundle name is lower-cased; the asset name below keeps the caller's case.
            return $"jingle/{assetPath.ToLower()}.ab";
        }

        /// <summary>
        /// ジングル用のアセット名を取得する
        /// </summary>
        /// <param name="assetPath">AssetsからのAudioClip場所</param>
        /// <returns>アセット名</returns>
        public static string GetAssetName(string assetPath)
        {
            // The path is kept as given, so callers must pass it with the file extension and the
            // exact case.
            return $"assets/audio/Jingle/{assetPath}";
        }
    }
}
