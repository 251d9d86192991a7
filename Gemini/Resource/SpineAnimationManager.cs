/*
 * Loads Spine animation prefabs for units and monsters and keeps the loaded roots in two
 * capacity-limited caches keyed by asset name. Every load goes through the same steps: check the
 * cache, load the bundle, build the skeleton data, fix shader links, unload the bundle, cache the
 * root and, optionally, correct its position. Unit loads retry with a fixed fallback unit when the
 * requested one yields nothing, and monster loads have no fallback. Callers get either the root's
 * first child or all of its children, so a root holding two animations can be used as one object
 * or as a pair. Both async/await and coroutine-with-callback entry points are provided.
 */
using Gemini.Config;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Spine.Unity;
using GeServerAgent.Model.Service;

namespace Gemini.Resource
{

	/// <summary>
	///  スパインアニメーションを生成します。
	/// </summary>
	[Prefab("SpineAnimationManager", true)]
	public class SpineAnimationManager : ManagerBase<SpineAnimationManager>
	{
		/// <summary>アニメーション読み込みの際、取得が出来なかった場合のフォールバックユニットID</summary>
		private const long fallbackUnitId = 2005050100;

		/// <summary>ユニット画像用キャッシュ</summary>
		private ObjectCache<string, GameObject> unitCache = new ObjectCache<string, GameObject>(SpineAnimationConfig.UnitCacheCapacity);
		/// <summary>モンスター画像用キャッシュ</summary>
		private ObjectCache<string, GameObject> monsterCache = new ObjectCache<string, GameObject>(SpineAnimationConfig.MonsterCacheCapacity);

		/// <summary>アニメーションページに割り当てられたアセットバンドルローダー</summary>
		protected override AssetBundleLoaderCore MyAssetBundleLoader
		{
			get { return AssetBundleLoader.Instance.LoaderForAnimation; }
		}

		/// <summary>
		/// ユニットIDと衣装番号からユニットアニメーションを取得する
		/// </summary>
		public async Task<GameObject> LoadUnitAnimationAsync(long unitId, int variationNo = 0)
		{
			// Passing three arguments selects the private overload, which tries the requested unit
			// and then the fallback unit. GetFirst then narrows the root to its first child if it
			// has one.
			var result = await LoadUnitAnimationAsync(unitId, variationNo, fallbackUnitId);
			return GetFirst(result);
		}

		/// <summary>
		/// 2in1対応のアニメーションを含む、ユニットアニメーションを取得する
		/// </summary>
		public async Task<GameObject[]> LoadUnitAnimationsAsync(long unitId, int variationNo = 0)
		{
			// Same load as the single-object version, but every child of the root is returned
			// instead of only child 0.
			var result = await LoadUnitAnimationAsync(unitId, variationNo, fallbackUnitId);
			return GetArray(result);
		}

		/// <summary>
		/// モンスター画像を取得する
		/// </summary>
		public async Task<GameObject> LoadMonsterAnimationAsync(string resourceId)
		{
			// Both the bundle name and the asset name come from resourceId. With no fallback, a
			// failed load gives null here and also from GetFirst.
			var result = await LoadAnimationAsync(
				SpineAnimationConfig.MonsterAssetBundleName(resourceId),
				SpineAnimationConfig.MonsterAssetName(resourceId),
				monsterCache);
			return GetFirst(result);
		}

		/// <summary>
		/// 2in1対応のアニメーションを含む、モンスターアニメーションを取得する
		/// </summary>
		public async Task<GameObject[]> LoadMonsterAnimationsAsync(string resourceId)
		{
			var result = await LoadAnimationAsync(
				SpineAnimationConfig.MonsterAssetBundleName(resourceId),
				SpineAnimationConfig.MonsterAssetName(resourceId),
				monsterCache);
			return GetArray(result);
		}

		/// <summary>
		/// A null root passes through as null. A root with children, such as a two-in-one prefab,
		/// is reduced to child 0.
		/// </summary>
		private GameObject GetFirst(GameObject obj)
		{
			return obj != null && obj.transform.childCount > 0
				? obj.transform.GetChild(0).gameObject
				: obj;
		}

		private GameObject[] GetArray(GameObject obj)
		{
			// Null stays null rather than becoming an empty array; the coroutine path relies on
			// this to decide whether to load the fallback unit.
			if (obj == null)
			{
				return null;
			}

			// Example: a root with children A and B returns [A, B], and a childless root returns
			// [root].
			return 0 < obj.transform.childCount
				? obj.transform.Children().Select(t => t.gameObject).ToArray()
				: new GameObject[] { obj };
		}

		/// <summary>
		/// ユニットIDと衣装番号からユニットアニメーションを取得する
		/// </summary>
		private async Task<GameObject> LoadUnitAnimationAsync(long unitId, int variationNo, long fallbackUnitId)
		{
			GameObject animation = null;

			//2in1のユニットは補正しない
			var isCorrectCoordinate = !UnitService.Instance.IsTwoForOneUnit(unitId);
			// Two-in-one units skip ResetLocalPosition, so the relative placement of their child
			// animations in the prefab is kept.
			animation = await LoadAnimationAsync(
				SpineAnimationConfig.UnitAssetBundleName(unitId, variationNo),
				SpineAnimationConfig.UnitAssetName(unitId, variationNo),
				unitCache, isCorrectCoordinate);

			// Any null from the first attempt triggers the fallback load, including a null
			// produced by a logged exception.
			if (animation != null)
			{
				return animation;
			}

			// The fallback always uses variation 0 and the default position correction. It shares
			// unitCache, so a later failure can be served from the cache.
			return await LoadAnimationAsync(
				SpineAnimationConfig.UnitAssetBundleName(fallbackUnitId, 0),
				SpineAnimationConfig.UnitAssetName(fallbackUnitId, 0),
				unitCache);

		}

		private async Task<GameObject> LoadAnimationAsync(
			string assetBundleName,
			string assetName,
			ObjectCache<string, GameObject> cache,
			bool isCorrectCoordinate = true)
		{
			try
			{
				// The cache is keyed by asset name only. An entry whose object has been destroyed
				// compares equal to null under Unity's equality rules, so it is loaded again.
				if (cache.TryGetValue(assetName, out var animation) && animation != null)
				{
					return animation;
				}
				animation = await LoadFromAssetBundle<GameObject>(assetBundleName, false);
				if (null == animation)
				{
					return null;
				}

				// GetComponentsInChildren includes the root itself, so both a single-animation
				// root and each child of a two-in-one root are covered.
				var skeletonAnimations = animation.GetComponentsInChildren<SkeletonAnimation>();
				if (skeletonAnimations != null)
				{
					foreach (var skeletonAnimation in skeletonAnimations)
					{
						// GetSkeletonData(true) builds the skeleton data now, while the bundle is
						// still loaded. Null components or null data assets are skipped.
						skeletonAnimation?.SkeletonDataAsset?.GetSkeletonData(true);
					}
				}
				AssetBundleLoader.FixShaderLink(animation);

				// The bundle is unloaded only after the skeleton data and shader links have been
				// prepared.
				UnloadAssetBundle(assetBundleName, true);
				// The same instance is cached and returned, so the position correction below also
				// changes the cached object. Later cache hits return it as is, whatever
				// isCorrectCoordinate says.
				cache.Add(assetName, animation);

				if (isCorrectCoordinate)
				{
					ResetLocalPosition(animation);
				}
				return animation;
			}
			catch (System.Exception ex)
			{
				// Any exception is logged and turned into null, so callers see it the same way as
				// a missing asset.
				GeServerAgent.Utility.GeLogger.Error(ex);
				return null;
			}
		}

		/// <summary>
		/// 自身の文位置を矯正する
		/// </summary>
		private void ResetLocalPosition(GameObject obj)
		{
			obj.transform.localPosition = Vector3.zero;
			//親のGameObjectを1Fに移動したとき、子がずれるバグがあるため、同じオフセットを戻す
			if (obj.transform.childCount > 0)
			{
				// After the root is zeroed, every child is shifted by the first child's offset, so
				// the first child lands at the local origin and the others keep their spacing.
				// Example: children at (1,2,0) and (3,2,0) end at (0,0,0) and (2,0,0).
				var offset = obj.transform.GetChild(0).localPosition;
				foreach (var t in obj.transform.Children())
				{
					t.localPosition -= offset;
				}
			}
		}
		/// <summary>
		/// 必須コンポーネントチェック
		/// </summary>
		/// <param name="obj">チェック対象オブジェクト</param>
		/// <returns>必須コンポーネント足りているか</returns>
		private bool IsValidAnimation(GameObject obj)
		{
			if (null == obj)
			{
				GeServerAgent.Utility.GeLogger.Warning("cacheObject is Null");
				return false;
			}
			var skeletonAnimation = obj.GetComponent<SkeletonAnimation>();
			if (null == skeletonAnimation)
			{
				GeServerAgent.Utility.GeLogger.Warning("skeletonAnimation is Null");
				return false;
			}
			else if (null == skeletonAnimation.skeletonDataAsset)
			{
				GeServerAgent.Utility.GeLogger.Warning("skeletonAnimation.skeletonDataAsset is Null");
				return false;
			}
			return true;
		}


		/// <summary>
		/// アニメーション表示用のobjectをリソースから読み込む
		/// </summary>
		/// <param name="assetBundleName">アセットバンドル名</param>
		/// <param name="callback">読み込み後のコールバック</param>
		/// <param name="isCorrectCoordinate">アニメーションの位置を矯正するか</param>
		/// <returns></returns>
		private IEnumerator LoadAnimationCoroutine(
			string assetBundleName,
			string assetName,
			ObjectCache<string, GameObject> cache,
			System.Action<GameObject> callback,
			System.Action endCallBack = null,
			bool isCorrectCoordinate = true
			)
		{

			string animationName = null;
			GameObject animation = null;

			yield return LoadFromAssetBundleOnCoroutine<GameObject>(assetBundleName, assetName, unloadAssetBundleImmediately: false, null,
				result =>
				{
					animation = result;
				});

			var assetBundle = MyAssetBundleLoader.Find(assetBundleName);
			if (assetBundle != null)
			{
				// Each name overwrites the previous one, so the asset loaded below is the last
				// name in the bundle's list.
				foreach (var name in assetBundle.GetAllAssetNames())
				{
					animationName = name;
				}
			}

			// If the bundle is not found, callback is not called and only endCallBack runs.
			// Callers waiting on isFinish then resume with a null result and go on to the
			// fallback.
			if (MyAssetBundleLoader.Find(assetBundleName) != null)
			{
				animation = assetBundle.LoadAsset<GameObject>(animationName);
				// A missing asset reports null and ends the coroutine early, but endCallBack still
				// runs so the waiting coroutine does not wait forever.
				if (null == animation)
				{
					callback.Invoke(null);
					endCallBack?.Invoke();
					yield break;
				}
				AssetBundleLoader.FixShaderLink(animation);

				UnloadAssetBundle(assetBundleName, true);

				cache.Add(assetName, animation);

				if (isCorrectCoordinate)
				{
					ResetLocalPosition(animation);
				}

				callback.Invoke(animation);
			}

			if (endCallBack != null)
			{
				endCallBack.Invoke();
			}
		}

		private IEnumerator LoadUnitAnimationCoroutine(
			long unitId,
			int variationNo,
			long fallbackUnitId,
			System.Action<GameObject> loadCallBack,
			System.Action<bool> notice = null
			)
		{
			GameObject result = null;
			bool isFinish = false;

			//2in1のユニットは補正しない
			var isCorrectCoordinate = !UnitService.Instance.IsTwoForOneUnit(unitId);
			// The load runs as a separate coroutine, and this one polls once per frame until
			// endCallBack sets isFinish. loadCallBack and notice are therefore called once, after
			// the attempts finish.
			StartCoroutine(
			LoadAnimationCoroutine(
			SpineAnimationConfig.UnitAssetBundleName(unitId, variationNo),
			SpineAnimationConfig.UnitAssetName(unitId, variationNo),
			unitCache,
			callback =>
			{
				result = callback;
			},
			endCallBack: () =>
			{
				isFinish = true;
			},
			isCorrectCoordinate: isCorrectCoordinate)
			);

			while (!isFinish)
			{
				yield return null;
			}

			//obj取得失敗
			result = GetFirst(result);
			// A non-null first child means success and skips the fallback.
			if (result != null)
			{
				loadCallBack.Invoke(result);
				notice?.Invoke(true);
				yield break;
			}

			// isFinish is reused for the fallback attempt, so it must be reset before that attempt
			// starts or the wait below would end at once.
			isFinish = false;

			StartCoroutine(
				LoadAnimationCoroutine(
					SpineAnimationConfig.UnitAssetBundleName(fallbackUnitId, 0),
					SpineAnimationConfig.UnitAssetName(fallbackUnitId, 0),
					unitCache,
					callback =>
				{
					result = callback;
				},
					endCallBack: () =>
					{
						isFinish = true;
					},
					isCorrectCoordinate: true)
				);

			while (!isFinish)
			{
				yield return null;
			}

			result = GetFirst(result);
			// The fallback result is delivered even when it is null, so loadCallBack can receive
			// null.
			loadCallBack.Invoke(result);
			notice?.Invoke(true);
		}

		/// <summary>
		/// ユニットアニメーション読み込み
		/// </summary>
		/// <param name="unitId">	ユニットID</param>
		/// <param name="loadCallBack">	読み込み後のコールバック</param>
		/// <param name="finishCallBack">読み込み終了時のコールバック</param>
		/// <returns></returns>
		public IEnumerator LoadUnitAnimationCoroutine(
			long unitId,
			int variationNo,
			System.Action<GameObject> loadCallBack,
			System.Action finishCallBack = null)
		{
			GameObject loadResult = null;
			bool isFinish = false;
			// The inner coroutine reports completion through notice. This wrapper waits for that
			// report and only then calls loadCallBack, followed by finishCallBack.
			StartCoroutine(
				LoadUnitAnimationCoroutine(
					unitId,
					variationNo,
					fallbackUnitId,
					getResult =>
					{
						loadResult = getResult;
					},
					notice =>
					{
						// Both call sites pass true, so any report ends the wait.
						isFinish = notice;
					})
				);

			while (!isFinish)
			{
				yield return null;
			}

			loadCallBack?.Invoke(loadResult);
			finishCallBack?.Invoke();
		}

		/// <summary>
		/// ユニットアニメーション読み込み
		/// </summary>
		/// <param name="unitId">	ユニットID</param>
		/// <param name="loadCallBack">	読み込み後のコールバック</param>
		/// <returns></returns>
		private IEnumerator LoadUnitAnimationsCoroutine(
			long unitId,
			int variationNo,
			long fallbackUnitId,
			System.Action<GameObject[]> loadCallBack,
			System.Action<bool> notice = null
			)
		{
			GameObject[] result = null;
			GameObject loadResult = null;
			bool isFinish = false;

			//2in1のユニットは補正しない
			var isCorrectCoordinate = !UnitService.Instance.IsTwoForOneUnit(unitId);
			StartCoroutine(
			LoadAnimationCoroutine(
			SpineAnimationConfig.UnitAssetBundleName(unitId, variationNo),
			SpineAnimationConfig.UnitAssetName(unitId, variationNo),
			unitCache,
			callback =>
			{
				loadResult = callback;
			},
			endCallBack: () =>
			{
				isFinish = true;
			},
			isCorrectCoordinate: isCorrectCoordinate)
			);

			while (!isFinish)
			{
				yield return null;
			}

			//obj取得失敗
			result = GetArray(loadResult);
			// Only a failed first load reaches the fallback. A root without children still counts
			// as success, as a one-element array.
			if (result != null)
			{
				loadCallBack.Invoke(result);
				notice?.Invoke(true);
				yield break;
			}

			isFinish = false;

			StartCoroutine(
				LoadAnimationCoroutine(
					SpineAnimationConfig.UnitAssetBundleName(fallbackUnitId, 0),
					SpineAnimationConfig.UnitAssetName(fallbackUnitId, 0),
					unitCache,
					callback =>
				{
					loadResult = callback;
				},
					endCallBack: () =>
					{
						isFinish = true;
					},
					isCorrectCoordinate: true)
				);

			while (!isFinish)
			{
				yield return null;
			}

			result = GetArray(loadResult);
			// This is delivered even when the fallback also fails, in which case loadCallBack
			// receives null.
			loadCallBack.Invoke(result);
			notice?.Invoke(true);
		}

		/// <summary>
		/// ユニットアニメーション配列読み込み
		/// </summary>
		/// <param name="unitId">ユニットID</param>
		/// <param name="loadCallBack">読み込み後のコールバック</param>
		/// <param name="finishCallBack">読み込み終了時のコールバック</param>
		/// <returns></returns>
		public IEnumerator LoadUnitAnimationsCoroutine(
			long unitId,
			int spineType,
			System.Action<GameObject[]> loadCallBack,
			System.Action finishCallBack = null)
		{
			GameObject[] loadResult = null;
			bool isFinish = false;
			// spineType is passed in the variation number's position, so it selects the unit's
			// variation bundle and asset names.
			StartCoroutine(
				LoadUnitAnimationsCoroutine(
					unitId,
					spineType,
					fallbackUnitId,
					getResult =>
					{
						loadResult = getResult;
					},
					notice =>
					{
						isFinish = notice;
					})
				);

			while (!isFinish)
			{
				yield return null;
			}

			loadCallBack?.Invoke(loadResult);
			finishCallBack?.Invoke();
		}
	}
}
