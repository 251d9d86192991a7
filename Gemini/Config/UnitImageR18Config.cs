using UnityEngine;

namespace Gemini.Config
{
    /// <summary>
    /// ユニットのR18画像設定値を扱うクラス
    /// </summary>
    public static class UnitImageR18Config
    {
        /// <summary>
        /// ユニット顔画像テクスチャのキャッシュ容量
        /// </summary>
        public static int FaceTextureCacheCapacity = 0;

        /// <summary>
        /// ユニットの顔画像のアセットバンドル名を取得する
        /// </summary>
        /// <param name="unitId">ユニットID</param>
        /// <param name="variationNo">再臨段階</param>
        /// <returns>アセットバンドル名</returns>
        public static string GetFaceAssetBundleName(long unitId, int variationNo)
        {
            // Same layout as UnitImageConfig, but under the unitr18 folder.
            return $"image/unitr18/{unitId}/{unitId}_{variationNo.ToString("00")}_face.png.ab";
        }

        /// <summary>
        /// ユニットの顔画像のファイル名を取得する
        /// </summary>
        /// <param name="unitId">ユニットID</param>
        /// <param name="variationNo">再臨</param>
        /// <returns>ファイル名</returns>
        public static string GetFaceAssetName(long unitId, int variationNo)
        {
            return $"assets/image/unitr18/{unitId}/{unitId}_{variationNo.ToString("00")}_face.png";
        }
        /// <summary>
        /// ユニット立ち絵テクスチャのキャッシュ容量
        /// </summary>
        public static int StandTextureCacheCapacity = 10;

        /// <summary>
        /// ユニットの立ち絵のアセットバンドル名を取得する
        /// </summary>
        /// <param name="unitId">ユニットID</param>
        /// <param name="variationNo">再臨</param>
        /// <returns>アセットバンドル名</returns>
        public static string GetStandAssetBundleName(long unitId, int variationNo)
        {
            return $"image/unitr18/{unitId}/{unitId}_{variationNo.ToString("00")}_stand.png.ab";
        }

        /// <summary>
        /// ユニットの立ち絵のファイル名を取得する
        /// </summary>
        /// <param name="unitId">ユニットID</param>
        /// <param name="variationNo">再臨</param>
        /// <returns>ファイル名</returns>
        public static string GetStandAssetName(long unitId, int variationNo)
        {
            return $"assets/image/unitr18/{unitId}/{unitId}_{variationNo.ToString("00")}_stand.png";
        }

        /// <summary>
        /// 背景テクスチャのキャッシュ容量
        /// </summary>
        public static int BackgroundTextureCacheCapacity = 7;

        /// <summary>
        /// 背景画像のアセットバンドル名を取得する
        /// </summary>
        /// <param name="imagePath">画像パス</param>
        /// <returns>アセットバンドル名</returns>
        public static string GetBackgroundAssetBundleName(string imagePath)
        {
            // imagePath must include its extension, and it keeps its case.
            return $"image/unitr18/{imagePath}.ab";
        }

        /// <summary>
        /// 背景のファイル名を取得する
        /// </summary>
        /// <param name="imagePath">画像パス</param>
        /// <returns>ファイル名</returns>
        public static string GetBackgroundAssetName(string imagePath)
        {
            return $"assets/image/unitr18/{imagePath}";
        }

        /// <summary>
        /// テスト立ち絵のアセットバンドル名を取得
        /// </summary>
        /// <returns>アセットバンドル名</returns>
        public static string GetTestStandAssetBundleName()
        {
            // These are fixed paths that do not depend on any unit.
            return "image/unitr18/test_stand.png.ab";
        }
        /// <summary>
        /// テスト立ち絵のファイル名を取得
        /// </summary>
        /// <returns>ファイル名</returns>
        public static string GetTestStandAssetName()
        {
            return "assets/image/unitr18/test_stand.png";
        }
        /// <summary>
        /// テスト顔画像のアセットバンドル名を取得
        /// </summary>
        /// <returns>アセットバンドル名</returns>
        public static string GetTestFaceAssetBundleName()
        {
            return "image/unitr18/test_face.png.ab";
        }
        /// <summary>
        /// テスト顔画像のファイル名を取得
        /// </summary>
        /// <returns>ファイル名</returns>
        public static string GetTestFaceAssetName()
        {
            return "assets/image/unitr18/test_face.png";
        }
    }
}
