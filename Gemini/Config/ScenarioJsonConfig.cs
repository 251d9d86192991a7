/*
 * Builds asset bundle names, asset names and a debug download URL for scenario JSON files. The
 * unit overloads add the prefix unit/{unitId}/ and then call the plain overloads.
 */
using System;
using UnityEngine;

namespace Gemini.Config
{
    /// <summary>
    /// シナリオのjson用設定値を扱うクラス
    /// </summary>
    public static class ScenarioJsonConfig
    {
        /// <summary>
        /// シナリオのjson用のアセットバンドル名を取得する
        /// </summary>
        /// <param name="resourceId">リソースID</param>
        /// <returns>アセットバンドル名</returns>
        public static string GetAssetBundleName(string resourceId)
        {
            // Lowercased, so IDs that differ only in case map to the same bundle name.
            return $"scenariojson/{resourceId.ToLower()}.json.ab";
        }

        /// <summary>
        /// シナリオのjson用のアセット名を取得する
        /// </summary>
        /// <param name="resourceId">リソースID</param>
        /// <returns>アセット名</returns>
        public static string GetAssetName(string resourceId)
        {
            // Case is kept here, so the asset name can differ in case from its bundle name.
            return $"assets/scenariojson/{resourceId}.json";
        }

        /// <summary>
        /// ユニットに紐づいたリソースの
        /// シナリオのjson用のアセットバンドル名を取得する
        /// </summary>
        /// <param name="unitId">ユニットID</param>
        /// <param name="resourceId">リソースID</param>
        /// <returns>アセットバンドル名</returns>
        public static string GetAssetBundleName(long unitId, string resourceId)
        {
            // Example: unitId 100 and "Ep01" give "scenariojson/unit/100/ep01.json.ab".
            return GetAssetBundleName($"unit/{unitId}/{resourceId}");
        }

        /// <summary>
        /// ユニットに紐づいたリソースの
        /// シナリオのjson用のアセット名を取得する
        /// </summary>
        /// <param name="unitId">ユニットID</param>
        /// <param name="resourceId">リソースID</param>
        /// <returns>アセット名</returns>
        public static string GetAssetName(long unitId, string resourceId)
        {
            // The same input gives "assets/scenariojson/unit/100/Ep01.json", with the case kept.
            return GetAssetName($"unit/{unitId}/{resourceId}");
        }

        /// <summary>
        /// スクリプトエディターのシナリオデバッグ用のスクリプトパスを取得する
        /// </summary>
        /// <param name="scenarioIdName">シナリオのIdとして使われている名称</param>
        /// <returns>スクリプトエディターのシナリオデバッグ用のスクリプトパス</returns>
        public static string GetDebugScenario(string scenarioIdName)
        {
            var fileName = $"{scenarioIdName}.json";
            // Uses local time to the second, so two requests made within the same second get the
            // same URL.
            var version = "?v=" + System.DateTime.Now.ToString("yyyyMMddHHmmss"); //適当なクエリ付加してキャッシュ回避

            // The root comes from AssetBundleConfig.GetCdnRoot. The path segment is fixed, and the
            // file name is not lowercased.
            return $"{AssetBundleConfig.GetCdnRoot()}/public/original_assets/scenariojson/{fileName}{version}";
        }
    }
}
