using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// The bundle name and the asset name come from the same lowercased path, so they must change
    /// together.
    /// </summary>
    public static class ExtraStandImageConfig
    {
		/// <summary>
		/// 立ち絵の縁取りテクスチャの取得元のアセットバンドル名を取得する
		/// </summary>
		/// <param name="imagePath">アプリ登録名</param>
		/// <returns>取得元のアセットバンドル名</returns>
		public static string GetExtraAssetBundleName(string imagePath)
		{
			// Example: "Foo" gives "image/foo_stand.png.ab".
			return "image/" + imagePath.ToLower() + "_stand.png.ab";
		}

		/// <summary>
		/// 立ち絵の縁取りテクスチャの取得元のアセット名を取得する
		/// </summary>
		/// <param name="imagePath">アプリ登録名</param>
		/// <returns>取得元のアセット名</returns>
		public static string GetExtraAssetName(string imagePath)
		{
			return "assets/image/" + imagePath.ToLower() + "_stand.png";
		}

		/// <summary>
		/// テクスチャのキャッシュ管理クラスのキャッシュ数
		/// </summary>
		/// <remarks>32*10 = 320MB分(DXT1圧縮)</remarks>
		public static int ExtraTextureCacheCapacity = 10;
	}
}
