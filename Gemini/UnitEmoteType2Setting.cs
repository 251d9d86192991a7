/*
 * Loads the asset bundle that holds a unit's type 2 emotes. CreateUnitInstance gets the bundle
 * name from the unit ID through EmoteResourceConfig and stores an asset name. LoadTo then fetches
 * the bundle asynchronously and LazyLoadTo hands it to a callback, both through
 * UnitEmoteType2Manager.
 */
using System;
using System.Threading.Tasks;
using Gemini.Config;
using Gemini.Resource;
using GeServerAgent.Utility;
using UnityEngine;

namespace Gemini {
	public class UnitEmoteType2Setting : ScriptableObject {
		#region SerializeFields

		/// <summary>
		/// These are private auto-properties that Unity does not serialize, so only
		/// CreateUnitInstance sets them.
		/// </summary>
		private string assetBundleName { get; set;}
		private string assetName { get; set;}

		#endregion

		private UnitEmoteType2Setting() { }

		public static UnitEmoteType2Setting CreateUnitInstance(long unitId, string assetName) {
			var setting = CreateInstance<UnitEmoteType2Setting>();
			setting.assetBundleName = EmoteResourceConfig.GetEmoteType2AssetBundleName(unitId);
			setting.assetName = assetName;
			return setting;
		}


		/// <summary>
		/// アクセスロード
		/// </summary>
		/// <param name="enableCache"></param>
		/// <returns>AssetBundle</returns>
		public async Task<AssetBundle> LoadTo(bool enableCache = true) {
			return await LoadToBase(enableCache);
		}

		/// <summary>
		/// アクセスロード
		/// </summary>
		/// <param name="enableCache">キャッシュを使用するか</param>
		/// <returns>AssetBundle</returns>
		private async Task<AssetBundle> LoadToBase(bool enableCache) {
			try {
				// assetBundleNameが空だったらアセットとして読みに行かない
				if(string.IsNullOrEmpty(assetBundleName)) {
					return null;
				}
				return await UnitEmoteType2Manager.Instance.LoadAssetBundle(assetBundleName, enableCache);
			}
			catch (Exception e) {
				GeLogger.Error(e);
				throw;
			}
		}

		/// <summary>
		/// アクセスロード
		/// </summary>
		/// <param name="act"></param>
		public void LazyLoadTo(Action<AssetBundle> act) {
			LazyLoadToBase(act);
		}

		/// <summary>
		/// アクセスロード
		/// </summary>
		/// <param name="act"></param>
		private void LazyLoadToBase(Action<AssetBundle> act) {
			try {
				// Unlike LoadToBase, there is no empty name check here, so the name goes to the
				// manager as is. Only exceptions thrown during this call are caught.
				UnitEmoteType2Manager.Instance.LazyLoadAssetBundle(assetBundleName, act);
			}
			catch (Exception e) {
				GeLogger.Error(e);
				throw;
			}
		}
	}

}
