/*
 * Loads text assets through the animation bundle loader, either awaited directly or queued through
 * a lazy worker that calls back once per request. Loaded assets go into a six-entry cache keyed by
 * asset name. Bind creates the worker, so it must run before LazyLoadTextAsset, whose requests it
 * processes.
 */
using System.Threading.Tasks;
using UnityEngine;
using  System;

namespace Gemini.Resource
{
	/// <summary>
	/// ユニットID毎のEmoteの情報を管理します。
	/// </summary>
	[Prefab("UnitEmoteAnimationManager", true)]
	public class UnitEmoteAnimationManager : ManagerBase<UnitEmoteAnimationManager>
	{
		private class LazyLoadRequest
		{
			/// <summary>ロードするアセットバンドル名</summary>
			public string AssetBundleName { get; set; }
			/// <summary>ロードするアセットのファイル名</summary>
			public string AssetName { get; set; }
			/// <summary>ロードした直後に実行するアクション</summary>
			public Action<TextAsset> Callback { get; set; }
		}
		private ObjectCache<string, TextAsset> _cache = new ObjectCache<string, TextAsset>(6);

		private LazyWorker<LazyLoadRequest> _lazyWorker;

		protected override AssetBundleLoaderCore MyAssetBundleLoader
		{
			get { return AssetBundleLoader.Instance.LoaderForAnimation; }
		}

		/// <summary>
		/// UnitEmoteAnimationManagerの初期化をする
		/// </summary>
		public void Bind()
		{
			_lazyWorker = new LazyWorker<LazyLoadRequest>(this);
			_lazyWorker.Bind(async (request) =>
			{
				// Queued loads always use the cache. A null result skips both the callback and the
				// delay of 20 that follows each delivered asset.
				var result = await LoadTextAsset(request.AssetBundleName, request.AssetName, true);
				if (null != result)
				{
					request.Callback?.Invoke(result);
					await GeServerAgent.Utility.TaskUtil.Delay(20);
				}
			});
		}

		/// <summary>
		/// 非同期に特定のアセットをリストアする
		/// </summary>
		/// <param name="assetBundleName">アセットバンドル名</param>
		/// <param name="assetName">アセットファイル名</param>
		/// <param name="callBack">ロードした直後に実行するアクション</param>
		public void LazyLoadTextAsset(string assetBundleName, string assetName, Action<TextAsset> callBack)
		{
			var request = new LazyLoadRequest
			{
				AssetBundleName = assetBundleName,
				AssetName = assetName,
				Callback = callBack,
			};
			_lazyWorker.Request(request);
		}

		/// <summary>
		/// アセットバンドルから特定のアセットをリストアする。
		/// 別途キャッシュ機能を使う場合はenableCacheを無効にして、キャッシュをクライアント側で実装すること
		/// </summary>
		/// <param name="assetBundleName">アセットバンドル名</param>
		/// <param name="assetName">アセットファイル名</param>
		/// <param name="enableCache">キャッシュフラグ</param>
		public async Task<TextAsset> LoadTextAsset(string assetBundleName, string assetName, bool enableCache)
		{
			TextAsset spine = null;
			// The cache is checked whatever enableCache says; enableCache only decides whether a
			// freshly loaded asset is stored.
			if (_cache.TryGetValue(assetName, out spine))
			{
				return spine;
			}
			spine = await LoadFromAssetBundle<TextAsset>(assetBundleName, assetName, true);
			if (enableCache)
			{
				_cache.Add(assetName, spine);
			}
			return spine;
		}
	}
}
