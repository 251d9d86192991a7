using UnityEngine;

namespace Gemini.Config
{
    /// <summary>
    /// ユニットの画像設定値を扱うクラス
    /// </summary>
    public static class UnitImageConfig
    {
        /// <summary>
        /// ユニット顔画像テクスチャのキャッシュ容量
        /// </summary>
        public static int FaceTextureCacheCapacity = 0;

        /// <summary>
        /// ユニットの顔画像のアセットバンドル名を取得する
        /// </summary>
        /// <param name="unitId">ユニットID</param>
        /// <param name="variationNo">再臨</param>
        /// <returns>アセットバンドル名</returns>
        public static string GetFaceAssetBundleName(long unitId, int variationNo)
        {
            // The variation number is padded to two digits, and the bundle name is the asset name
            // plus ".ab" without the "assets/" prefix.
            return $"image/unit/{unitId}/{unitId}_{variationNo.ToString("00")}_face.png.ab";
        }

        /// <summary>
        /// ユニットの顔画像のファイル名を取得する
        /// </summary>
        /// <param name="unitId">ユニットID</param>
        /// <param name="variationNo">再臨</param>
        /// <returns>ファイル名</returns>
        public static string GetFaceAssetName(long unitId, int variationNo)
        {
            // Must stay in step with the bundle name above, with the same unitId and padding.
            return $"assets/image/unit/{unitId}/{unitId}_{variationNo.ToString("00")}_face.png";
        }

        /// <summary>
        /// ユニット立ち絵テクスチャのキャッシュ容量
        /// </summary>
        public static int StandTextureCacheCapacity = 4;

        /// <summary>
        /// ユニットの立ち絵のアセットバンドル名を取得する
        /// </summary>
        /// <param name="unitId">ユニットID</param>
        /// <param name="variationNo">再臨</param>
        /// <returns>アセットバンドル名</returns>
        public static string GetStandAssetBundleName(long unitId, int variationNo)
        {
            // Same layout as the face image, but with a "_stand" suffix.
            return $"image/unit/{unitId}/{unitId}_{variationNo.ToString("00")}_stand.png.ab";
        }

        /// <summary>
        /// ユニットの立ち絵のファイル名を取得する
        /// </summary>
        /// <param name="unitId">ユニットID</param>
        /// <param name="variationNo">再臨</param>
        /// <returns>ファイル名</returns>
        public static string GetStandAssetName(long unitId, int variationNo)
        {
            return $"assets/image/unit/{unitId}/{unitId}_{variationNo.ToString("00")}_stand.png";
        }
    }
}
