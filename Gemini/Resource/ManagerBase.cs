/*
 * Shared loading front end for singleton resource managers: each subclass supplies one
 * AssetBundleLoaderCore through MyAssetBundleLoader, and every method here forwards to it. The
 * async methods await the loader directly. The coroutine variants start the loader's coroutine on
 * this MonoBehaviour, poll once per frame until it signals completion, then hand the results to
 * the caller's callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini.Resource
{
	public abstract class ManagerBase<SelfType> : SingletonMonoBehaviour<SelfType> where SelfType : MonoBehaviour
	{
		/// <summary>
		/// Chosen per subclass; each manager shown returns a property of
		/// AssetBundleLoader.Instance, so several managers can share one loader.
		/// </summary>
		protected abstract AssetBundleLoaderCore MyAssetBundleLoader { get; }

		/// <summary>
		/// AssetBundleを扱えるようにする
		/// </summary>
		/// <param name="assetBundleName"></param>
		/// <returns></returns>
		public virtual async Task<AssetBundle> LoadAssetBundle(string assetBundleName)
		{
			var result = await this.MyAssetBundleLoader.Load(assetBundleName);
			// Both branches return the loader's result, so a failed load reaches the caller as
			// null.
			if (result == null)
			{
				return null;
			}

			return result;
		}

		/// <summary>
		/// AssetBundle全体を展開したDictionaryを取得する
		/// </summary>
		/// <typeparam name="AssetType"></typeparam>
		/// <param name="assetBundleName"></param>
		/// <returns></returns>
		public virtual async Task<Dictionary<string, AssetType>> LoadFromAssetBundles<AssetType>(
			string assetBundleName, bool unloadAssetBundleImmediately = true) where AssetType : UnityEngine.Object
		{
			return await this.MyAssetBundleLoader.LoadAssets<AssetType>(assetBundleName, unloadAssetBundleImmediately);
		}

		/// <summary>
		/// AssetBundleからAssetを取得する
		/// </summary>
		/// <typeparam name="AssetType"></typeparam>
		/// <param name="assetBundleName"></param>
		/// <param name="assetName"></param>
		/// <returns></returns>
		public virtual async Task<AssetType> LoadFromAssetBundle<AssetType>(
			string assetBundleName, string assetName, bool unloadAssetBundleImmediately = true) where AssetType : UnityEngine.Object
		{
			return await this.MyAssetBundleLoader.LoadAsset<AssetType>(assetBundleName, assetName, unloadAssetBundleImmediately);
		}

		/// <summary>
		/// AssetBundleからAssetを取得する(SchedulerForLazyUpdate対応版)
		/// </summary>
		/// <typeparam name="AssetType"></typeparam>
		/// <param name="assetBundleName"></param>
		/// <param name="assetName"></param>
		/// <returns></returns>
		public virtual IEnumerator LoadFromAssetBundleOnFrame<AssetType>(
			string assetBundleName, string assetName, bool unloadAssetBundleImmediately = true) where AssetType : UnityEngine.Object
		{
			// Yielding the loader's enumerator makes Unity run it as a nested coroutine, so this
			// finishes only when that one does.
			yield return this.MyAssetBundleLoader.LoadAssetOnFrame<AssetType>(assetBundleName, assetName, unloadAssetBundleImmediately);
		}

		/// <summary>
		/// AssetBundleからAssetを取得する（末尾名を指定しない、一つだけ取得するもの）
		/// </summary>
		/// <typeparam name="AssetType"></typeparam>
		/// <param name="assetBundleName"></param>
		/// <param name="callback"></param>
		/// <returns></returns>
		public virtual async Task<AssetType> LoadFromAssetBundle<AssetType>(
			string assetBundleName, bool unloadAssetBundleImmediately = true) where AssetType : UnityEngine.Object
		{
			return await this.MyAssetBundleLoader.LoadAsset<AssetType>(assetBundleName, unloadAssetBundleImmediately);
		}

		/// <summary>
		/// AssetBundle Unloadを扱えるようにする
		/// </summary>
		/// <param name="assetBundleName"></param>
		/// <returns></returns>
		public virtual void UnloadAssetBundle(string assetBundleName, bool unloadDependencies = true)
		{
			// Both loader calls always get false as their second argument; unloadDependencies only
			// decides whether the dependency call is made.
			this.MyAssetBundleLoader.Unload(assetBundleName, false);
			if (true == unloadDependencies)
			{
				this.MyAssetBundleLoader.UnloadDependencies(assetBundleName, false);
			}
		}

		/// <summary>
		/// AssetBundleからAssetを非同期で取得する
		/// </summary>
		/// <typeparam name="AssetType"></typeparam>
		/// <param name="assetBundleName"></param>
		/// <param name="assetName"></param>
		/// <param name="callback"></param>
		/// <returns></returns>
		public virtual IEnumerator LoadFromAssetBundleOnCoroutine<AssetType>(
			string assetBundleName,
			string assetName,
			bool unloadAssetBundleImmediately = true,
			Action endCallBack = null,
			Action<AssetType> callback = null) where AssetType : UnityEngine.Object
		{
			AssetType resultAsset = null;
			var isFinish = false;

			// The caller's callbacks are not passed to the loader. Local lambdas record the result
			// and completion instead, so the caller's callbacks run only after this coroutine has
			// seen the end signal.
			StartCoroutine(
				this.MyAssetBundleLoader.LoadAssetOnCoroutine<AssetType>(
					assetBundleName,
					assetName,
					unloadAssetBundleImmediately,
					endCallBack: () => { isFinish = true; },
					callback: (AssetType result) =>
					{
						resultAsset = result;
					}));

			// Polls one frame at a time. This coroutine finishes only once the loader invokes its
			// end callback, and resultAsset stays null if the loader never reported an asset.
			while (false == isFinish)
			{
				yield return null;
			}

			// The result callback runs first, then endCallBack, each only when supplied.
			if (null != callback) { callback(resultAsset); }
			if (null != endCallBack) { endCallBack(); }
		}

		/// <summary>
		/// AssetBundleから一括でAssetを非同期で取得する
		/// </summary>
		/// <typeparam name="AssetType"></typeparam>
		/// <param name="assetBundleName"></param>
		/// <param name="assetName"></param>
		/// <param name="callback"></param>
		/// <returns></returns>
		public virtual IEnumerator LoadFromBulkAssetBundle<AssetType>(
			List<string> assetBundleName,
			List<string> assetName,
			Action<List<AssetType>> callback,
			bool unloadAssetBundleImmediately = true) where AssetType : UnityEngine.Object
		{
			var isFinish = false;
			List<AssetType> resultAsset = new List<AssetType>();

			// The two lists are read as pairs by index, so assetName needs at least as many
			// entries as assetBundleName.
			this.MyAssetBundleLoader.AddRequests(assetBundleName, assetName);

			StartCoroutine(
				this.MyAssetBundleLoader.RunBulkLoad<AssetType>(
					result =>
					{
						isFinish = result;
					}, 4));

			// RunBulkLoad reports completion through its bool callback; a false report keeps this
			// loop waiting.
			while (false == isFinish) { yield return null; }
			// Results are fetched from the loader in request order, so the list handed to callback
			// lines up index for index with the input lists.
			for (int i = 0; i < assetBundleName.Count; ++i)
			{
				resultAsset.Add(this.MyAssetBundleLoader.GetLoadedAsset<AssetType>(assetBundleName[i], assetName[i]));
			}
			callback(resultAsset);
		}
	}
}
