/*
 * Keeps whole asset bundles from the animation bundle loader in a dictionary keyed by bundle name.
 * Bundles are loaded either directly or through a lazy worker queue started by Bind. Names marked
 * with SetSaveAssetBundleName survive ClearCache, which drops and unloads every other cached
 * bundle. RemoveAssetBundleName releases a marked name and then clears the cache. The dictionary
 * has no capacity limit, so entries stay until ClearCache removes them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using System;

namespace Gemini.Resource
{
	/// <summary>
	/// ユニットID毎のEmoteType2の情報を管理します。
	/// </summary>
	[Prefab("UnitEmoteType2Manager", true)]
	public class UnitEmoteType2Manager : ManagerBase<UnitEmoteType2Manager>
	{
		private class LazyLoadRequest
		{
			/// <summary>ロードするアセットバンドル名</summary>
			public string AssetBundleName { get; set; }
			/// <summary>ロードした直後に実行するアクション</summary>
			public Action< AssetBundle> Callback { get; set; }
		}
		private Dictionary<string, AssetBundle> EmoteAssetBundleCache = new Dictionary<string, AssetBundle>();
		private List<string> SaveAssetBundleNames = new List<string>();

		private LazyWorker<LazyLoadRequest> _lazyWorker;

		protected override AssetBundleLoaderCore MyAssetBundleLoader
		{
			get { return AssetBundleLoader.Instance.LoaderForAnimation; }
		}

		/// <summary>
		/// アセットバンドル配列キャッシュをクリアします
		/// </summary>
		public void ClearCache()
		{
			// The names are copied into a separate list first, because removing from the
			// dictionary while enumerating it would throw.
			var removeTargetNames = EmoteAssetBundleCache.Where(table => !SaveAssetBundleNames.Contains(table.Key)).Select(table => table.Key).ToList();

			for (var i = removeTargetNames.Count - 1; 0 <= i; i--)
			{
				var removeTargetName = removeTargetNames[i];
				EmoteAssetBundleCache.Remove(removeTargetName);
				UnloadAssetBundle(removeTargetName, true);
			}
		}

		/// <summary>
		/// アセットバンドル配列キャッシュで削除をしないように保存します
		/// </summary>
		/// <param name="assetBundleName"></param>
		public void SetSaveAssetBundleName(string assetBundleName)
		{
			if (!SaveAssetBundleNames.Contains(assetBundleName))
			{
				SaveAssetBundleNames.Add(assetBundleName);
			}
		}

		/// <summary>
		/// アセットバンドル配列キャッシュを削除します
		/// </summary>
		/// <param name="assetBundleName"></param>
		public void RemoveAssetBundleName(string assetBundleName)
		{
			if (SaveAssetBundleNames.Contains(assetBundleName))
			{
				UnloadAssetBundle(assetBundleName, true);
				SaveAssetBundleNames.RemoveAll(s => s == assetBundleName);
				// With its protection gone, the name's dictionary entry is dropped by this
				// ClearCache call along with all other unprotected entries.
				ClearCache();
			}
		}

		/// <summary>
		/// アセットバンドル配列キャッシュで削除をしないようにするリストをクリアします
		/// </summary>
		public void ClearSaveAssetBundleNames()
		{
			// Only the protection list is cleared; cached bundles stay until the next ClearCache.
			SaveAssetBundleNames.Clear();
		}

		/// <summary>
		/// UnitEmoteType2Managerの初期化をする
		/// </summary>
		public void Bind()
		{
			_lazyWorker = new LazyWorker<LazyLoadRequest>(this);
			_lazyWorker.Bind(async (request) =>
				{
					var result = await LoadAssetBundle(request.AssetBundleName, true);
					if (null != result)
					{
						// The callback also runs with null, so a queued request gets a reply
						// whether or not the bundle loaded.
						request?.Callback.Invoke(result);
					}
					else
					{
						request?.Callback.Invoke(null);
					}

					await Task.CompletedTask;
				});
		}

		/// <summary>
		/// 非同期に特定のアセットバンドルをリストアする
		/// </summary>
		/// <param name="assetBundleName">アセットバンドル名</param>
		/// <param name="callBack">ロードした直後に実行するアクション</param>
		public void LazyLoadAssetBundle(string assetBundleName,  Action< AssetBundle> callBack)
		{
			var request = new LazyLoadRequest
			{
				AssetBundleName = assetBundleName,
				Callback = callBack,
			};
			_lazyWorker.Request(request);
		}

		/// <summary>
		/// アセットバンドルから特定のアセットバンドルファイルをリストアする。
		/// </summary>
		/// <param name="assetBundleName">アセットバンドル名</param>
		/// <param name="enableCache">キャッシュフラグ</param>
		public async Task< AssetBundle> LoadAssetBundle(string assetBundleName, bool enableCache)
		{
			if (EmoteAssetBundleCache.ContainsKey(assetBundleName))
			{
				return EmoteAssetBundleCache[assetBundleName];
			}

			var assetBundle = await LoadAssetBundle(assetBundleName);

			// This is checked again after the await because another call for the same name may
			// have stored its bundle in the meantime. The first stored entry is kept, and this
			// call still returns its own result.
			if (!EmoteAssetBundleCache.ContainsKey(assetBundleName))
			{
				EmoteAssetBundleCache.Add(assetBundleName, assetBundle);
			}

			return assetBundle;
		}

	}
}
