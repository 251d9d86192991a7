namespace Gemini.Config
{
    /// <summary>
    /// パーティクルシステムの設定値を扱うクラス
    /// </summary>
    public static class ParticleSystemConfig
    {
        /// <summary>
        /// パーティクルシステムのキャッシュ容量
        /// </summary>
        public static int CacheCapacity = 32;

        /// <summary>
        /// パーティクルシステムのアセットバンドル名を取得する
        /// </summary>
        /// <param name="resourceId">リソースid</param>
        /// <returns>アセットバンドル名</returns>
        public static string GetAssetBundleName(string resourceId)
        {
            // The bundle sits under particle_systems/, but the asset name below points into
            // common_effect/prefabs; both take the same resourceId.
            return $"particle_systems/{resourceId}.prefab.ab";
        }

        /// <summary>
        /// 共通演出エフェクトのプレハブ名を取得する
        /// </summary>
        /// <param name="resourceId">リソースId</param>
        /// <returns>名称</returns>
        public static string GetCommonEffectAssetName(string resourceId)
        {
            // The ".prefab" extension is added here, so resourceId must not include it.
            return $"assets/ge/scene/common_effect/prefabs/{resourceId}.prefab";
        }
    }
}
