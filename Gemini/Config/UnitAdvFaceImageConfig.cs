namespace Gemini.Config
{
    /// <summary>
    /// ユニットの顔画像設定値を扱うクラス
    /// </summary>
    public class UnitAdvFaceImageConfig
    {
        /// <summary>
        /// テクスチャのキャッシュ容量
        /// </summary>
        public static int TextureCacheCapacity = 1;

        /// <summary>
        /// ユニットの高解像度の顔画像のアセットバンドル名を取得する
        /// </summary>
        /// <param name="unitId">ユニットID</param>
        /// <param name="variationNo">再臨</param>
        /// <returns>アセットバンドル名</returns>
        public static string GetAssetBundleName(long unitId, int variationNo)
        {
            // The variation number is padded to two digits: unit 5, variation 2 gives
            // ".../5_02_adv.png.ab".
            return $"image/unit/{unitId}/{unitId}_{variationNo.ToString("00")}_adv.png.ab";
        }

        /// <summary>
        /// ユニットの高解像度の顔画像のファイル名を取得する
        /// </summary>
        /// <param name="unitId">ユニットID</param>
        /// <param name="variationNo">再臨</param>
        /// <returns>ファイル名</returns>
        public static string GetAssetName(long unitId, int variationNo)
        {
            return $"assets/image/unit/{unitId}/{unitId}_{variationNo.ToString("00")}_adv.png";
        }
    }
}
