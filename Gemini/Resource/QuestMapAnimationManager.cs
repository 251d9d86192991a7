/*
 * Builds Spine animation objects from SkeletonDataAsset entries in asset bundles and hands out
 * instances of cached templates. A template is created once per asset name, parented under this
 * manager and left inactive. Every caller gets an Instantiate copy that FixShaderLink activates
 * and shader-fixes. Bind must be called before LazyLoadAnimation, which queues requests onto a
 * LazyWorker.
 */
using Spine.Unity;
using System.Threading.Tasks;
using UnityEngine;
using Gemini.Config;
using GeServerAgent.Utility;
using UniRx;
using System;

namespace Gemini.Resource
{
	[PrefabAttribute("QuestMapAnimationManager", true)]
	public class QuestMapAnimationManager : ManagerBase<QuestMapAnimationManager>
	{
		protected override AssetBundleLoaderCore MyAssetBundleLoader { get { return AssetBundleLoader.Instance.LoaderForAnimation; } }

		ObjectCache<string, GameObject> _cache = new ObjectCache<string, GameObject>(QuestMapAnimationConfig.SpineAnimationCacheCapacity);
		LazyWorker<LazyLoadRequest>     _lazyWorker;

		//
		// Lazy Load
		//
		public void Bind()
		{
			_lazyWorker = new LazyWorker<LazyLoadRequest>(this);
			// Each request loads, calls back and then waits 50 ms, on top of the worker's pause
			// after every batch of four. Callback is invoked without a null check, so it must be
			// supplied.
			_lazyWorker.Bind(async (request) => 
			{
				var go = await LoadAnimation(request.AssetBundleName, request.AssetName);

				request.Callback(go);

				await TaskUtil.Delay(50);
			});
		}
		public void LazyLoadAnimation(string assetBundleName, string assetName, Action<GameObject> callback)
		{
			var request = new LazyLoadRequest()
			{
				AssetBundleName = assetBundleName,
				AssetName       = assetName,
				Callback        = callback,
			};
			_lazyWorker.Request(request);
		}

		//
		// ノーマルの読み込み
		//
		public async Task<GameObject> LoadAnimation(string assetBundleName, string assetName)
		{
			GameObject go = null;
			GameObject scribbleEffect = null;
			if (_cache.TryGetValue(assetName, out scribbleEffect) && (null != scribbleEffect))
			{
				// A cache hit skips the bundle entirely and returns a fresh copy of the template.
				go = GameObject.Instantiate(scribbleEffect);
				FixShaderLink(go);
				return go;
			}

			scribbleEffect = new GameObject("SpineObject");

			var skeletonData = await LoadFromAssetBundle<SkeletonDataAsset>(assetBundleName, assetName, false);
			if (null == skeletonData)
			{
				GeLogger.Warning("skeletonData is null");
				// skeletonData is a local that nothing reassigns, so a null result is returned
				// instead of waiting.
				return null;
			}

			var skeletonAnimation = scribbleEffect.AddComponent<SkeletonAnimation>();
			var meshRenderer = scribbleEffect.GetComponentInChildren<Renderer>(true);

			skeletonAnimation.skeletonDataAsset = skeletonData;
			skeletonAnimation?.SkeletonDataAsset?.GetSkeletonData(true);

			// The template stays cached and inactive under this manager so later calls can copy
			// it. Instantiate of the inactive template yields an inactive copy, which
			// FixShaderLink then activates.
			_cache.Add(assetName, scribbleEffect);
			scribbleEffect.transform.SetParent(this.transform);
			scribbleEffect.SetActive(false);

			go = GameObject.Instantiate(scribbleEffect);
			FixShaderLink(go);

			UnloadAssetBundle(assetBundleName, true);

			return go;
		}

		private class LazyLoadRequest
		{
			public string AssetBundleName { get; set; }
			public string AssetName { get; set; }
			public Action<GameObject> Callback { get; set; }
		}

		public void FixShaderLink(GameObject gameObject)
		{
			// SkeletonAnimation:Update() を再開するため
			gameObject.SetActive(true);
			SkeletonAnimation animation = gameObject.GetComponent<SkeletonAnimation>();
			Renderer rendererRef = gameObject.GetComponentInChildren<Renderer>(true);
			// Needs a SkeletonAnimation on the object and a Renderer somewhere beneath it; either
			// being absent throws when dereferenced.
			AssetBundleLoader.FixShaderLink(animation.gameObject);
			AssetBundleLoader.FixShaderLink(gameObject);
			AssetBundleLoader.FixShaderLink(rendererRef.gameObject);
		}
	}
}
