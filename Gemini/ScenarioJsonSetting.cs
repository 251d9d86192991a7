/*
 * Loads a scenario's JSON as a TextAsset through ScenarioJsonManager. Unlike the image settings,
 * the bundle and asset names are resolved once, in CreateInstance, and kept in private fields.
 * They come either from a resource id alone or from a unit id plus a resource id. LoadTo and
 * Preload await a checked load, LazyLoadTo hands the names and a callback to the manager, and
 * GetCahedScenario only reads what has been cached.
 */
using UnityEngine;
using System.Threading.Tasks;
using System;
using GeServerAgent.Utility;
using Gemini.Resource;
using Gemini.Config;

namespace Gemini
{
	/// <summary>
	/// シナリオの設定.
	/// </summary>
	public class ScenarioJsonSetting : ScriptableObject
	{
		/// <summary>
		/// Fixed once CreateInstance returns; nothing here changes them later.
		/// </summary>
		string		assetBundleName;
        string      assetName;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        ScenarioJsonSetting() 
        {
		}

		/// <summary>
		/// シナリオの設定を生成.
		/// </summary>
		/// <param name="resourceId">リソースID.</param>
		/// <returns>シナリオの設定</returns>
		public static ScenarioJsonSetting CreateInstance(string resourceId)
		{
			ScenarioJsonSetting scenarioSetting = ScriptableObject.CreateInstance<ScenarioJsonSetting>();

			scenarioSetting.assetBundleName				= ScenarioJsonConfig.GetAssetBundleName( resourceId );
			scenarioSetting.assetName					= ScenarioJsonConfig.GetAssetName( resourceId);

			return scenarioSetting;
		}

        /// <summary>
        /// シナリオの設定を生成.
        /// </summary>
        /// <param name="unitId">ユニットID.</param>
        /// <param name="resourceId">リソースID.</param>
        /// <returns>シナリオの設定</returns>
        public static ScenarioJsonSetting CreateInstance(long unitId, string resourceId)
        {
            ScenarioJsonSetting scenarioSetting = ScriptableObject.CreateInstance<ScenarioJsonSetting>();

            scenarioSetting.assetBundleName = ScenarioJsonConfig.GetAssetBundleName(unitId, resourceId);
            scenarioSetting.assetName = ScenarioJsonConfig.GetAssetName(unitId, resourceId);

            return scenarioSetting;
        }

		public async Task<TextAsset> LoadTo( bool enableCache = true ) {
			var asset = await LoadToBase(enableCache);
			if( null == asset ) {
				return null;
			}

			return asset;
		}

		/// <summary>
		/// 事前呼出.
		/// </summary>
		public async Task Preload() {
			// The asset is discarded; only the load with caching on matters here.
			var asset = await LoadToBase(true);
		}

		public TextAsset GetCahedScenario() {
			// Does not load anything; it asks the manager for what an earlier cached load kept
			// under these two names.
			return ScenarioJsonManager.Instance.GetCachedScenario( assetBundleName, assetName );
		}

        private async Task<TextAsset> LoadToBase(bool enableCache) {
			try {
				// Empty names give null without calling the manager, so a scenario whose config
				// gives no name simply loads nothing.
				if (string.IsNullOrEmpty(assetBundleName)) {
					return null;
				}

				if (string.IsNullOrEmpty(assetName)) {
					return null;
				}

				return await ScenarioJsonManager.Instance.LoadTextAsset(assetBundleName, assetName, enableCache);
				
			} catch (Exception e) {
				GeLogger.Error(e);
				throw;
			}
		}

		public void LazyLoadTo( System.Action<TextAsset> act ) {
			LazyLoadToBase( act );
		}

		/// <summary>
		/// Unlike LoadToBase, this has no empty-name checks; errors are logged and rethrown.
		/// </summary>
		void LazyLoadToBase( System.Action<TextAsset> act) {
			try {
				ScenarioJsonManager.Instance.LazyLoadTextAsset(assetBundleName, assetName, act);
			} catch (Exception e) {
				GeLogger.Error(e);
				throw;
			}
		}
	}
}
