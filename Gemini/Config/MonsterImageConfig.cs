namespace Gemini.Config
{
    /// <summary>
    /// モンスターの画像設定値を扱うクラス
    /// </summary>
    public static class MonsterImageConfig
    {
        /// <summary>
        /// モンスター立ち絵のテクスチャのキャッシュ容量
        /// </summary>
        public static int StandTextureCacheCapacity = 12;

        /// <summary>
        /// モンスター立ち絵のアセットバンドル名を取得する
        /// </summary>
        /// <param name="resourceId">リソースID</param>
        /// <returns>アセットバンドル名</returns>
        public static string GetStandAssetBundleName(string resourceId)
        {
            // Unlike the battle paths below, resourceId is not lower-cased here, and the file name
            // is always the fixed "stand.png".
            return $"image/monster/{resourceId}/stand.png.ab";
        }

        /// <summary>
        /// モンスター立ち絵のファイル名を取得する
        /// </summary>
        /// <param name="resourceId">リソースID</param>
        /// <returns>ファイル名</returns>
        public static string GetStandAssetName(string resourceId)
        {
            return $"assets/image/monster/{resourceId}/stand.png";
        }

        /// <summary>
        /// モンスター顔画像テクスチャのキャッシュ容量
        /// </summary>
        public static int FaceTextureCacheCapacity = 32;

        /// <summary>
        /// モンスター顔画像のアセットバンドル名を取得する
        /// </summary>
        /// <param name="resourceId">リソースID</param>
        /// <returns>アセットバンドル名</returns>
        public static string GetFaceAssetBundleName(string resourceId)
        {
            // resourceId appears twice, once as the folder and once as the file prefix, so both
            // must match.
            return $"image/monster/{resourceId}/{resourceId}_face.png.ab";
        }

        /// <summary>
        /// モンスター顔画像のファイル名を取得する
        /// </summary>
        /// <param name="resourceId">リソースID</param>
        /// <returns>ファイル名</returns>
        public static string GetFaceAssetName(string resourceId)
        {
            return $"assets/image/monster/{resourceId}/{resourceId}_face.png";
        }

        /// <summary>
        /// モンスター戦闘シーン内立ち絵のテクスチャのキャッシュ容量
        /// </summary>
        public static int BattleTextureCacheCapacity = 12;

        /// <summary>
        /// モンスター戦闘シーン内立ち絵のアセットバンドル名を取得する
        /// </summary>
        /// <param name="resourceId">リソースID</param>
        /// <returns>アセットバンドル名</returns>
        public static string GetBattleAssetBundleName(string resourceId)
        {
            // The battle image is lower-cased in both the bundle and the asset name, unlike the
            // stand and face paths above.
            return $"image/battlemonster/{resourceId.ToLower()}.ab";
        }

        /// <summary>
        /// モンスター戦闘シーン内立ち絵のファイル名を取得する
        /// </summary>
        /// <param name="resourceId">リソースID</param>
        /// <returns>ファイル名</returns>
        public static string GetBattleAssetName(string resourceId)
        {
            // Example: resourceId "M01" gives "assets/ge/scene/m_m01/textures/m01.png".
            return $"assets/ge/scene/m_{resourceId.ToLower()}/textures/{resourceId.ToLower()}.png";
        }
    }
}
