/*
 * Builds the asset bundle name and asset name for a tutorial popup image from one path.
 */
using UnityEngine;

namespace Gemini.Config
{
    public class TutorialPopupConfig
    {
        /// <summary>
        /// テクスチャのキャッシュ容量
        /// </summary>
        public static int TextureCacheCapacity = 1;

        /// <summary>
        /// アセットバンドル用のアセットバンドル名を取得する
        /// </summary>
        /// <param name="imagePath">アセットバンドルにするアセットのパス。Web側のファイルの場所で指定すると良い</param>
        /// <returns>アセットバンドル名</returns>
        public static string GetAssetBundleName(string imagePath)
        {
            // The path is not lowercased, unlike in SEConfig, so its case carries into the bundle
            // name.
            return $"image/tutorial/{imagePath}.ab";
        }
        public static string GetAssetName(string imagePath)
        {
            // No extension is added: "a/b" maps to the bundle "image/tutorial/a/b.ab" and the
            // asset "assets/image/tutorial/a/b".
            return $"assets/image/tutorial/{imagePath}";
        }
    }
}
