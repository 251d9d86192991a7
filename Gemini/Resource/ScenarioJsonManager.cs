/*
 * Loads scenario TextAssets through the encrypted default loader, either directly or queued
 * through a LazyWorker set up by Bind. Up to 20 assets are cached by asset name. Cache lookups
 * ignore the bundle name, so the same asset name in two bundles shares one entry.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using GeServerAgent.Utility;

namespace Gemini.Resource
{
	[PrefabAttribute("ScenarioJsonManager", true)]
	public class ScenarioJsonManager : ManagerBase<ScenarioJsonManager>
	{
		protected override AssetBundleLoaderCore MyAssetBundleLoader { get { return AssetBundleLoader.Instance.LoaderForEncryptedDefault; } }

		private ObjectCache<string, TextAsset> _cache = new ObjectCache<string, TextAsset>(20);

		LazyWorker<LazyLoadRequest> _lazyWorker;

		//
		// Lazy Load
		//
		public void Bind()
		{
			_lazyWorker = new LazyWorker<LazyLoadRequest>(this);
			_lazyWorker.Bind(async (request) =>
			{
				// Lazy loads always cache, and the callback and 20 ms pause happen only when an
				// asset came back.
				var textAsset = await LoadTextAsset(request.AssetBundleName, request.AssetName, true);

				if (null != textAsset)
				{
					request.Callback?.Invoke(textAsset);
					await TaskUtil.Delay(20);
				}
			});
		}
		public void LazyLoadTextAsset(string assetBundleName, string assetName, Action<TextAsset> callback = null)
		{
			var request = new LazyLoadRequest()
			{
				AssetBundleName = assetBundleName,
				AssetName       = assetName,
				Callback        = callback,
			};
			_lazyWorker.Request(request);
		}

		/// <summary>
		/// TextAsset読み込み(Lazy不可)
		/// </summary>
		/// <param name="assetBundleName"></param>
		/// <param name="assetName"></param>
		/// <param name="enableCache"></param>
		/// <returns></returns>
		public async Task<TextAsset> LoadTextAsset(string assetBundleName, string assetName, bool enableCache)
		{
			TextAsset textAsset = null;
			// A cache hit returns before the bundle name is used at all.
			if (_cache.TryGetValue(assetName, out textAsset))
			{
				return textAsset;
			}

			textAsset = await LoadFromAssetBundle<TextAsset>(assetBundleName, assetName, true);
			if (enableCache) { _cache.Add(assetName, textAsset); }

			return textAsset;
		}

		public TextAsset GetCachedScenario(string assetBundleName, string assetName)
		{
			// Only reads the cache: it never loads and does not use assetBundleName, and a miss
			// logs a warning and returns null.
			TextAsset textAsset = null;

			if (_cache.TryGetValue(assetName, out textAsset))
			{
				return textAsset;
			}
			GeLogger.Warning("TextAsset is null. AssetName => " + assetName);

			return null;
		}

		private class LazyLoadRequest
		{
			public string AssetBundleName { get; set; }
			public string AssetName { get; set; }
			public Action<TextAsset> Callback { get; set; }
		}
	}
}
