/*
 * Loads particle effect prefabs through the animation loader and keeps them in two caches: a
 * capacity-limited ObjectCache filled on demand by LoadAsync, and a dictionary filled all at once
 * from one common bundle. Both caches hold the loaded prefab GameObjects themselves and are keyed
 * by asset name alone.
 */
using Gemini.Config;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini.Resource
{
	[PrefabAttribute("ParticleSystemManager", true)]
	public class ParticleSystemManager : ManagerBase<ParticleSystemManager>
	{
		protected override AssetBundleLoaderCore MyAssetBundleLoader { get { return AssetBundleLoader.Instance.LoaderForAnimation; } }

		ObjectCache<string, GameObject> _cache = new ObjectCache<string, GameObject>(ParticleSystemConfig.CacheCapacity);

		Dictionary<string, GameObject> _commonCache = new Dictionary<string, GameObject>();

		private async Task<ParticleSystem> DownloadAsync(string assetBundleName, string assetName, bool unloadAssetBundle)
		{
			// The bundle is kept loaded here so the caller decides when to unload;
			// LoadCommonParticleSystems reuses it across many assets before unloading once.
			var go = await LoadFromAssetBundle<GameObject>(assetBundleName, assetName, false);
			if (null == go)
			{
				return null;
			}

			var ps = go.GetComponent<ParticleSystem>();
			if (null == ps)
			{
				return null;
			}

			// GetComponentsInChildren includes the root, so the root system and every nested one
			// are moved to the Default layer.
			var listPS = go.GetComponentsInChildren<ParticleSystem>();
			foreach (var particle in listPS)
			{
				particle.gameObject.layer = (int)Layer.Default;
			}
			AssetBundleLoader.FixShaderLink(go);

			if (unloadAssetBundle) { UnloadAssetBundle(assetBundleName, true); }

			return ps;
		}

		public async Task<ParticleSystem> LoadAsync(string assetBundleName, string assetName)
		{
			// The cache key ignores assetBundleName, so the same asset name from two bundles
			// shares one entry.
			var ps = Find(assetName);
			if (null != ps)
			{
				return ps;
			}

			ps = await DownloadAsync(assetBundleName, assetName, true);
			if (null != ps)
			{
				_cache.Add(assetName, ps.gameObject);
			}
			return ps;
		}

		public ParticleSystem Find(string assetName)
		{
			if (_cache.TryGetValue(assetName, out GameObject go) && (null != go))
			{
				return go.GetComponent<ParticleSystem>();
			}
			return null;
		}

		// 共通パーティクル用検索
		public ParticleSystem FindCommon(string resourceId)
		{
			var assetName = ParticleSystemConfig.GetCommonEffectAssetName(resourceId);
			if (_commonCache.TryGetValue(assetName, out GameObject go) && (null != go))
			{
				return go.GetComponent<ParticleSystem>();
			}
			return null;
		}

		// 共通パーティクル用ダウンロード
		public async Task LoadCommonParticleSystems()
		{
			string assetBundleName = "particle_systems/common.ab";
			var assetBundle = await LoadAssetBundle(assetBundleName);
			foreach (var assetName in assetBundle.GetAllAssetNames())
			{
				var ps = await DownloadAsync(assetBundleName, assetName, false);
				if (null != ps)
				{
					// Dictionary.Add throws on a name already present, so this method expects to
					// run once.
					_commonCache.Add(assetName, ps.gameObject);
				}
			}
			UnloadAssetBundle(assetBundleName, true);
		}
	}
}
