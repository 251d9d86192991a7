using UnityEngine;

namespace Gemini.Config
{
    /// <summary>
    /// スプライトアトラスの設定値を扱うクラス
    /// </summary>
    public static class SpriteAtlasConfig
    {
        /// <summary>
        /// スプライトアトラスのキャッシュ容量
        /// </summary>
        public static int SpriteAtlasCacheCapacity = 0;

        /// <summary>
        /// スプライトアトラスのアセットバンドル名を取得する
        /// </summary>
        /// <param name="path">パス</param>
        /// <returns>アセットバンドル名</returns>
        public static string GetSpriteAtlasAssetBundleName(string path)
        {
            return $"spriteatlas/{path}.ab";
        }

        /// <summary>
        /// スプライトアトラスのアセット名を取得する
        /// </summary>
        /// <param name="path">パス</param>
        /// <param name="name">アセット名</param>
        /// <returns>アセット名</returns>
        public static string GetSpriteAtlasAssetName(string path, string name = "")
        {
            // When name is null or empty, path is also used as the file name: "ui" gives
            // "assets/spriteatlas/ui/ui.spriteatlas".
            var assetName = string.IsNullOrEmpty(name) ? path : name;
            return $"assets/spriteatlas/{path}/{assetName}.spriteatlas";
        }
    }
}
