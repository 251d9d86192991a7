using UnityEngine;

namespace Gemini.Config
{
    /// <summary>
    /// スパインアニメーションの設定値を扱うクラス
    /// </summary>
    public static class SpineAnimationConfig
    {
        /// <summary>
        /// ユニットのスパインアニメーションのキャッシュ容量
        /// </summary>
        public static int UnitCacheCapacity = 20;

        /// <summary>
        /// モンスターのスパインアニメーションのキャッシュ容量
        /// </summary>
        public static int MonsterCacheCapacity = 15;

        /// <summary>
        /// ユニットのスパインアニメーションのアセットバンドル名を取得する
        /// </summary>
        /// <param name="unitId">ユニットID</param>
        /// <param name="variationNo">再臨</param>
        /// <returns>アセットバンドル名</returns>
        public static string UnitAssetBundleName(long unitId, int variationNo)
        {
            // The bundle adds a "unit_" prefix but the asset name below has none; the variation
            // number is padded to two digits.
            return $"animation/spine/unit/unit_{unitId}_{variationNo.ToString("00")}.ab";
        }

        /// <summary>
        /// ユニットのスパインアニメーションのファイル名を取得する
        /// </summary>
        /// <param name="unitId">ユニットID</param>
        /// <param name="variationNo">再臨</param>
        /// <returns>ファイル名</returns>
        public static string UnitAssetName(long unitId, int variationNo)
        {
            // Example: unit 10, variation 1 gives "assets/animation/spine/unit/10_01.prefab".
            return $"assets/animation/spine/unit/{unitId}_{variationNo.ToString("00")}.prefab";
        }

        /// <summary>
        /// モンスタースパインアニメーションのアセットバンドル名を取得する
        /// </summary>
        /// <param name="resourceId">リソースID</param>
        /// <returns>アセットバンドル名</returns>
        public static string MonsterAssetBundleName(string resourceId)
        {
            // As with units, the bundle has a "monster_" prefix that the asset name lacks.
            return $"animation/spine/monster/monster_{resourceId}.ab";
        }

        /// <summary>
        /// モンスタースパインアニメーションのファイル名を取得する
        /// </summary>
        /// <param name="resourceId">リソースID</param>
        /// <returns>ファイル名</returns>
        public static string MonsterAssetName(string resourceId)
        {
            return $"assets/animation/spine/monster/{resourceId}.prefab";
        }
    }
}
