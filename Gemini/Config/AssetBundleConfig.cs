/*
 * Holds the CDN host roots and the path pieces from which asset bundle locations are built.
 * GetCdnRoot gives the host. GetAssetBundleBasePath adds a folder for each asset type and then the
 * platform directory. GetManifestName gives the manifest name. EnvironmentDirName and
 * SingleManifestName are writable statics read on every call, so changing them redirects every
 * later path or manifest lookup.
 */
namespace Gemini.Config
{
    public abstract class AssetBundleConfig
    {
        public enum AssetType
        {
            Animation,          // アニメーション
            Sounds,             // サウンド
            Default,            // その他
            EncryptedDefault,   // 暗号付きのデフォルト
            EncryptedAnimation, // 暗号付きのアニメーション
        };

        private const string developUrl = "https://stg.assets-cdn.example";
        private const string stagingUrl = "https://cdn-staging.assets-cdn.example";
        private const string release01Url = "https://cdn-release01.assets-cdn.example";
        private const string release02Url = "https://cdn-release02.assets-cdn.example";
        private const string featureUrl = "https://cdn-feature.assets-cdn.example";
        private const string feature02Url = "https://cdn-feature02.assets-cdn.example";
        private const string surveyUrl = "https://cdn-staging.assets-cdn.example";
        private const string release03Url = "https://cdn-release03.assets-cdn.example";
        private const string productionUrl = "https://cdn-production.assets-cdn.example";

        public static string EnvironmentDirName = "Android";
        public static string SingleManifestName = "Android";
        public const string MovieAssetsUrl = "public/movie_assets/pv.mp4"; // 動画ファイルのURL
        public const string MovieAssetsUrlForAndroid = "public/movie_assets/pv_test.mp4"; // 動画ファイルのURL(Android用動画ファイル)

        /// <summary>
        /// The production root is returned with no setting consulted; it has no trailing slash, so
        /// callers append paths that begin with "/".
        /// </summary>
        public static string GetCdnRoot()
        {
            return productionUrl;
        }

        public static string GetAssetBundleBasePath(AssetType assetType)
        {
            string assetDirName = "assets";
            // Default and any unlisted value keep "assets". With EnvironmentDirName "Android",
            // Sounds yields /public/sound_assets/Android/ and EncryptedAnimation yields
            // /public/e_assets/animation_assets/Android/.
            switch (assetType)
            {
                case AssetType.Animation: assetDirName = "animation_assets"; break;
                case AssetType.Sounds: assetDirName = "sound_assets"; break;
                case AssetType.EncryptedDefault: assetDirName = "e_assets/default_assets"; break;
                case AssetType.EncryptedAnimation: assetDirName = "e_assets/animation_assets"; break;
            }
            return "/public/" + assetDirName + "/" + EnvironmentDirName + "/";
        }

        /// <summary>
        /// assetType is not consulted, so every asset type shares the single manifest name.
        /// </summary>
        public static string GetManifestName(AssetType assetType)
        {
            return SingleManifestName;
        }
    }
}
