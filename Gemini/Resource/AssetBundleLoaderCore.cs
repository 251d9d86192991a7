/*
 * Loads Unity asset bundles for one asset type from a CDN and keeps them in a cache keyed by
 * bundle name, fetching them through a shared AssetBundleDownloader. Initialize must run first,
 * because it fetches the manifest that every load path needs for content hashes and dependency
 * lists; without it, loads report or log an error. Bundles are fetched either by async Task
 * methods or by coroutine variants, and the coroutine variants pass results through the
 * downloader's DownloadResults table, which is read and then cleared by name. For encrypted asset
 * types, the downloaded bundle holds one text asset whose bytes are decrypted and loaded as the
 * real bundle before it is cached. The load-all methods add unloaded dependencies, and the Unload
 * methods release bundles and drop them from the cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using UnityEngine;
using Gemini.Config;
using GeServerAgent.Utility;
using UniRx;

namespace Gemini.Resource
{
	/// <summary>
	/// Being a MonoBehaviour lets it start its own coroutines (BulkLoadOnFrame, RunBulkLoad,
	/// LoadAllCoroutine) and use Instantiate and Destroy when decrypting.
	/// </summary>
	public class AssetBundleLoaderCore : MonoBehaviour
	{
		#region SerializeFields
		/// <summary>
		/// Chooses the CDN base path in FileUrl. For EncryptedDefault and EncryptedAnimation, it
		/// also makes every load path decrypt the downloaded bundle before caching it.
		/// </summary>
		[SerializeField]
		private AssetBundleConfig.AssetType assetType = AssetBundleConfig.AssetType.Default;
		#endregion

		#region MemberFields
		/// <summary>
		/// Stays null until Initialize's manifest download succeeds; the download methods check it
		/// and report "manifest is not loaded" instead of fetching.
		/// </summary>
		private AssetBundleManifest manifest;

		/// <summary>
		/// Pairs a loaded asset with the asset name it was read under; LoadAllAssets returns a list
		/// of these.
		/// </summary>
		public class Asset<T>
		{
			public T data;
			public string name;
		}

		/// <summary>
		/// IsLoaded, Find and the dependency walk read this cache. Loads add to it with Add, and
		/// Unload removes entries.
		/// </summary>
		private Dictionary<string, AssetBundle> assetBundles = new Dictionary<string, AssetBundle>();

		private AssetBundleDownloader _downloader;
		/// <summary>
		/// Rewritten on each FileUrl call that builds a CDN address.
		/// </summary>
		private string _url;

		/// <summary>
		/// downloadTargets and downloadTargetUrls are parallel lists, so an entry at one index in
		/// one list belongs with the same index in the other; RemoveRequest relies on this.
		/// </summary>
		private List<string> downloadTargets = new List<string>();
		private List<string> downloadTargetUrls = new List<string>();

		#endregion

		#region MemberMethods
		/// <summary>
		/// Must be awaited before any load. If the manifest download fails, the error is only
		/// logged and manifest stays null.
		/// </summary>
		public async Task Initialize(AssetBundleDownloader downloader)
		{
			_downloader = downloader;
			await DownloadAssetBundleManifest();
		}

		public IEnumerable<string> LoadedAssetBundleNames
		{
			get { return assetBundles.Keys; }
		}

		/// <summary>
		/// Appends the hash as an "?h=" query, then returns the name unchanged if it contains
		/// "http"; otherwise it prefixes the CDN root plus the base path for assetType. For
		/// example, "ui/main" with a hash becomes root + base + "ui/main?h=" + hash text.
		/// </summary>
		private string FileUrl(string fileName, Hash128? hash = null)
		{
			if (hash != null)
			{
				fileName += "?h=" + hash;
			}

			if (fileName.Contains("http")) return fileName;

			_url = AssetBundleConfig.GetCdnRoot() + AssetBundleConfig.GetAssetBundleBasePath(assetType);

			return _url + fileName;
		}

		private async Task DownloadAssetBundleManifest()
		{
			// The tick count makes each manifest request URL differ from the previous one.
			var result = await _downloader.DownloadAssetBundle(FileUrl(AssetBundleConfig.SingleManifestName) + "?t=" + DateTime.Now.Ticks);
			if (result.Error != null)
			{
				GeLogger.Error(result.Error);
				return;
			}

			if (null != result.AssetBundle)
			{
				// Unload(false) frees the bundle but keeps the loaded manifest object usable.
				manifest = result.AssetBundle.LoadAsset("AssetBundleManifest") as AssetBundleManifest;
				result.AssetBundle.Unload(false);
			}
		}

		/// <summary>
		/// Returns an error result if there is no manifest, or the cached bundle if it is already
		/// loaded. Otherwise it downloads with the manifest hash, decrypts if needed and caches the
		/// bundle; exceptions become an error result instead of propagating.
		/// </summary>
		private async Task<AssetBundleDownloader.DownloadResult> DownloadAssetBundle(string assetBundleName, CancellationToken? token = null,
			AssetBundleDownloader.DownloadProgressCallback progressCallback = null)
		{
			if (null == manifest)
			{
				return new AssetBundleDownloader.DownloadResult() { Error = new InvalidOperationException("manifest is not loaded") };
			}

			AssetBundle ab = null;
			if (assetBundles.TryGetValue(assetBundleName, out ab))
			{
				return new AssetBundleDownloader.DownloadResult() { AssetBundle = ab };
			}

			try
			{
				var hash = manifest.GetAssetBundleHash(assetBundleName);
				var result = await _downloader.DownloadAssetBundle(FileUrl(assetBundleName),
					hash, token, progressCallback);
				if (null != result.AssetBundle)
				{
					if (assetType == AssetBundleConfig.AssetType.EncryptedDefault ||
						 assetType == AssetBundleConfig.AssetType.EncryptedAnimation)
					{
						// The decrypted bundle replaces the encrypted one in the result, so the
						// cache and the caller see only the decrypted bundle.
						AssetBundle decryptedAssetBundle = await DecryptAssetBundle(result.AssetBundle);
						result.AssetBundle = decryptedAssetBundle;
					}
					assetBundles.Add(assetBundleName, result.AssetBundle);
				}
				return result;
			}
			catch(Exception e)
			{
				GeLogger.Error(e);
				return new AssetBundleDownloader.DownloadResult() {Error = e};
			}
		}

		/// <summary>
		/// Coroutine counterpart that works through the downloader's DownloadResults. Early exits
		/// leave a result there under the bundle name, while the result of a real download is read
		/// and removed.
		/// </summary>
		private IEnumerator DownloadAssetBundleOnFrame(string assetBundleName, CancellationToken? token = null,
			AssetBundleDownloader.DownloadProgressCallback progressCallback = null)
		{
			if (null == manifest)
			{
				// Clears any earlier entry so that the Add below does not meet one under the same
				// name.
				RemoveResult(assetBundleName);
				_downloader.DownloadResults.Add(assetBundleName, new AssetBundleDownloader.DownloadResult() { Error = new InvalidOperationException("manifest is not loaded") });
				yield break;
			}

			AssetBundle ab = null;
			if (assetBundles.TryGetValue(assetBundleName, out ab))
			{
				RemoveResult(assetBundleName);
				_downloader.DownloadResults.Add(assetBundleName, new AssetBundleDownloader.DownloadResult() { AssetBundle = ab });
				yield break;
			}

			var hash = manifest.GetAssetBundleHash(assetBundleName);
			yield return _downloader.DownloadAssetBundleOnFrame(FileUrl(assetBundleName), assetBundleName, hash, token, progressCallback);
			// The downloader coroutine has finished by this point, so its result is expected under
			// assetBundleName.
			var result = _downloader.DownloadResults[assetBundleName];
			RemoveResult(assetBundleName);
			if (null != result.AssetBundle)
			{
				if (assetType == AssetBundleConfig.AssetType.EncryptedDefault ||
					 assetType == AssetBundleConfig.AssetType.EncryptedAnimation)
				{
					// DecryptAssetBundleOnCoroutine swaps result.AssetBundle for the decrypted
					// bundle, which is what gets cached next.
					yield return DecryptAssetBundleOnCoroutine(result);
				}
				assetBundles.Add(assetBundleName, result.AssetBundle);
			}
		}

		/// <summary>
		/// Adds each manifest dependency that is not already loaded and recurses into it. The
		/// HashSet keeps duplicates out, and loaded dependencies are neither added nor entered.
		/// </summary>
		private void AddRequiredDependencies(HashSet<string> result, string assetBundleName)
		{
			if (manifest == null) return;
			foreach (var name in manifest.GetAllDependencies(assetBundleName))
			{
				if (IsLoaded(name)) continue;
				result.Add(name);
				AddRequiredDependencies(result, name);
			}
		}

		public void RemoveResult(string assetBundleName)
		{
			// Locks on the results table itself, so other code locking on the same object cannot
			// interleave with the check and the removal.
			lock (_downloader.DownloadResults)
			{
				if (_downloader.DownloadResults.ContainsKey(assetBundleName))
				{
					_downloader.DownloadResults.Remove(assetBundleName);
				}
			}
		}

		/// <summary>
		/// Returns the names a load of assetBundleName would still need: the bundle itself unless
		/// it is loaded, plus its unloaded dependencies.
		/// </summary>
		public HashSet<string> FindRequiredAssetBundleNames(string assetBundleName)
		{
			var result = new HashSet<string>();
			if (!IsLoaded(assetBundleName)) result.Add(assetBundleName);
			AddRequiredDependencies(result, assetBundleName);

			return result;
		}

		/// <summary>
		/// Returns the unloaded dependencies of every bundle in the cache; the loaded bundles
		/// themselves are not included.
		/// </summary>
		public HashSet<string> FindRequiredAssetBundleNames()
		{
			var result = new HashSet<string>();

			foreach (var assetBundleName in assetBundles.Keys)
			{
				AddRequiredDependencies(result, assetBundleName);
			}

			return result;
		}

		public AssetBundle Find(string assetBundleName)
		{
			AssetBundle result = null;
			if (!assetBundles.TryGetValue(assetBundleName, out result)) return null;
			return result;
		}

		public bool IsLoaded(string assetBundleName)
		{
			return assetBundles.ContainsKey(assetBundleName);
		}

		/// <summary>
		/// Downloads with the manifest hash and unloads the bundle at once with Unload(true), so
		/// nothing enters assetBundles. Errors, including a missing manifest, are logged, and
		/// onFinally runs in every case.
		/// </summary>
		public async Task Cache(string assetBundleName, Action onFinally = null, AssetBundleDownloader.DownloadProgressCallback progressCallback = null)
		{
			GeLogger.Debug("Cache assetBundleName:" + assetBundleName);
			try
			{
				if (null == manifest)
				{
					throw new InvalidOperationException("manifest is not loaded");
				}

				var hash = manifest.GetAssetBundleHash(assetBundleName);
				var result = await _downloader.DownloadAssetBundle(FileUrl(assetBundleName), hash, null, progressCallback);
				if (result != null && result.AssetBundle != null)
				{
					result.AssetBundle.Unload(true);
				}
				return;
			}
			catch (Exception e)
			{
				GeLogger.Error(e);
				return;
			}
			finally
			{
				if (onFinally != null)
				{
					onFinally();
				}
			}
		}

		/// <summary>
		/// Errors are logged and null is returned; a cached bundle is returned without downloading.
		/// </summary>
		public async Task<AssetBundle> Load(string assetBundleName, AssetBundleDownloader.DownloadProgressCallback progressCallback = null)
		{
			var result = await DownloadAssetBundle(assetBundleName, null, progressCallback);
			if (result.Error != null)
			{
				GeLogger.ErrorLogImplement((result.Error).ToString());
			}

			return result.AssetBundle;
		}

		/// <summary>
		/// Loads the bundles one after another and scales progress to the whole list. With 4 names,
		/// the second bundle at 0.5 reports (1 + 0.5) / 4 = 0.375, and its completion reports 2 / 4
		/// = 0.5.
		/// </summary>
		public async Task Load(ICollection<string> assetBundleNames, AssetBundleDownloader.DownloadProgressCallback progressCallback = null)
		{
			float count = 0;
			foreach (var assetBundleName in assetBundleNames)
			{
				await Load(assetBundleName, (assetName, progress) =>
				{
					progress = (count + progress) / assetBundleNames.Count;
					if (progressCallback != null) progressCallback(assetName, progress);
				});
				if (progressCallback != null) progressCallback(assetBundleName, (++count) / assetBundleNames.Count);
			}
		}

		/// <summary>
		/// Yields the bundle coroutine so Unity runs it nested; the caller reads the bundle
		/// afterwards with Find.
		/// </summary>
		public IEnumerator LoadOnFrame(string assetBundleName, AssetBundleDownloader.DownloadProgressCallback progressCallback = null)
		{
			yield return DownloadAssetBundleOnFrame(assetBundleName, null, progressCallback);
		}

		public IEnumerator LoadOnFrame(ICollection<string> assetBundleNames, AssetBundleDownloader.DownloadProgressCallback progressCallback = null)
		{
			float count = 0;
			foreach (var assetBundleName in assetBundleNames)
			{
				yield return LoadOnFrame(assetBundleName, (assetName, progress) =>
										 {
											 progress = (count + progress) / assetBundleNames.Count;
											 if (progressCallback != null) progressCallback(assetName, progress);
										 });
				if (progressCallback != null) progressCallback(assetBundleName, (++count) / assetBundleNames.Count);
			}
		}

		/// <summary>
		/// finishAction runs after the load coroutine ends, whether it loaded the bundle, found it
		/// cached or hit an error.
		/// </summary>
		public IEnumerator LoadOnFrameCoroutine(string assetBundleName, AssetBundleDownloader.DownloadProgressCallback progressCallback = null, Action finishAction = null)
		{
			yield return DownloadAssetBundleOnFrame(assetBundleName, null, progressCallback);
			if (finishAction != null) finishAction();
		}

		/// <summary>
		/// コルーチン(DownloadAssetBundleOnFrame())を使用して指定のアセットバンドルを非同期で並列でロードする
		/// アセットバンドルの依存ファイルまでは探索しないので、指定するだけでロードされるもの以外はコードから明示的に動的に依存ファイル情報を追加してやる必要がある
		/// </summary>
		/// <param name="assetBundleNames"></param>
		/// <param name="progressCallback"></param>
		/// <returns></returns>
		public IEnumerator BulkLoadOnFrame(ICollection<string> assetBundleNames, AssetBundleDownloader.DownloadProgressCallback progressCallback = null)
		{
			// count rises as each coroutine is started, and finishCount rises as each one
			// finishes; only finishCount ends the wait below.
			float count = 0;
			int finishCount = 0;
			foreach (var assetBundleName in assetBundleNames)
			{
				StartCoroutine(LoadOnFrameCoroutine(assetBundleName, (assetName, progress) =>
				{
					progress = (count + progress) / assetBundleNames.Count;
					if (progressCallback != null) progressCallback(assetName, progress);
				}, () => finishCount++));
				if (progressCallback != null) progressCallback(assetBundleName, (++count) / assetBundleNames.Count);
			}

			//ここで落ち着くまで待つ、終わらないといけない
			while (finishCount < assetBundleNames.Count)
			{
				// Polls once per frame until every started coroutine has called its finish action.
				yield return null;
			}
		}

		public IEnumerator LoadAllOnFrame(string assetBundleName, AssetBundleDownloader.DownloadProgressCallback progressCallback = null)
		{
			yield return LoadAllOnFrame(new string[] { assetBundleName }, progressCallback);
		}
		
		/// <summary>
		/// Loads the bundle with its unloaded dependencies and returns it from the cache, so null
		/// means it did not load.
		/// </summary>
		public async Task<AssetBundle> LoadAll(string assetBundleName, AssetBundleDownloader.DownloadProgressCallback progressCallback = null)
		{
			await LoadAll(new string[]{ assetBundleName }, progressCallback);
			return Find(assetBundleName);
		}

		/// <summary>
		/// Builds one set of the requested names and their unloaded dependencies, so a shared
		/// dependency is loaded once, then loads the set one bundle at a time.
		/// </summary>
		public async Task LoadAll(ICollection<string> assetBundleNames, AssetBundleDownloader.DownloadProgressCallback progressCallback = null)
		{
			var targetAssetBundleNames = new HashSet<string>();
			foreach (var assetBundleName in assetBundleNames)
			{
				targetAssetBundleNames.Add(assetBundleName);
				AddRequiredDependencies(targetAssetBundleNames, assetBundleName);
			}
			await Load(targetAssetBundleNames, progressCallback);
		}
		
		public IEnumerator LoadAllOnFrame(ICollection<string> assetBundleNames, AssetBundleDownloader.DownloadProgressCallback progressCallback = null)
		{
			var targetAssetBundleNames = new HashSet<string>();
			foreach (var assetBundleName in assetBundleNames)
			{
				targetAssetBundleNames.Add(assetBundleName);
				AddRequiredDependencies(targetAssetBundleNames, assetBundleName);
			}
			yield return LoadOnFrame(targetAssetBundleNames, progressCallback);
		}

		/// <summary>
		/// Unknown names are ignored. unloadAllAllocatedObjects is passed to AssetBundle.Unload,
		/// where true also destroys objects already loaded from the bundle.
		/// </summary>
		public void Unload(string assetBundleName, bool unloadAllAllocatedObjects = false)
		{
			if (!IsLoaded(assetBundleName)) return;
			assetBundles[assetBundleName].Unload(unloadAllAllocatedObjects);
			assetBundles.Remove(assetBundleName);
		}

		/// <summary>
		/// Unloads every manifest dependency of the bundle; dependencies that are not cached are
		/// skipped by Unload.
		/// </summary>
		public void UnloadDependencies(string assetBundleName, bool unloadAllAllocatedObjects = false)
		{
			if (manifest == null) return;
			foreach (var name in manifest.GetAllDependencies(assetBundleName))
			{
				Unload(name, unloadAllAllocatedObjects);
			}
		}

		public void UnloadAll(string assetBundleName, bool unloadAllAllocatedObjects = false)
		{
			Unload(assetBundleName, unloadAllAllocatedObjects);
			UnloadDependencies(assetBundleName, unloadAllAllocatedObjects);
		}

		/// <summary>
		/// Loads the bundle with its dependencies and reads every asset of AssetType into a
		/// dictionary keyed by asset name. By default it then unloads the bundles with
		/// Unload(false), which keeps the returned assets alive. Returns null if the bundle did not
		/// load.
		/// </summary>
		public async Task<Dictionary<string, AssetType>> LoadAssets<AssetType>(string assetBundleName, bool unloadAssetBundleImmediately = true)
			where AssetType : UnityEngine.Object
		{
			AssetBundle ab = await LoadAll(assetBundleName);
			if (null == ab)
			{
				GeLogger.Warning("failed to load assetbundle : " + assetBundleName);
				return null;
			}

			var assets = GetAssets<AssetType>(ab);
			if (unloadAssetBundleImmediately)
			{
				UnloadAll(assetBundleName);
			}
			return assets;
		}

		/// <summary>
		/// Same load as LoadAssets, but reads one named asset and keeps the bundle loaded unless
		/// asked otherwise; a name the bundle lacks yields null from GetAsset.
		/// </summary>
		public async Task<AssetType> LoadAsset<AssetType>(string assetBundleName, string assetName, bool unloadAssetBundleImmediately = false)
			where AssetType : UnityEngine.Object
		{
			AssetBundle ab = await LoadAll(assetBundleName);
			if (null == ab)
			{
				GeLogger.Warning("failed to load assetbundle : " + assetBundleName);
				return default(AssetType);
			}

			var loadedAsset = GetAsset<AssetType>(assetName, ab);
			if (unloadAssetBundleImmediately)
			{
				UnloadAll(assetBundleName);
			}
			return loadedAsset;
		}
		
		public async Task<AssetType> LoadAsset<AssetType>(string assetBundleName, bool unloadAssetBundleImmediately = false)
			where AssetType : UnityEngine.Object
		{
			AssetBundle ab = await LoadAll(assetBundleName);
			if (null == ab)
			{
				GeLogger.Warning("failed to load assetbundle : " + assetBundleName);
				return default(AssetType);
			}
			
			// With no asset name given, the first name the bundle reports is used.
			var assetName = ab.GetAllAssetNames().FirstOrDefault();
			var loadedAsset = GetAsset<AssetType>(assetName, ab);
			if (unloadAssetBundleImmediately)
			{
				UnloadAll(assetBundleName);
			}
			return loadedAsset;
		}

		/// <summary>
		/// Makes sure the bundle and its dependencies are loaded, optionally unloading them again;
		/// the caller reads the asset, as LoadAssetOnCoroutine does.
		/// </summary>
		public IEnumerator LoadAssetOnFrame<AssetType>(string assetBundleName, string assetName, bool unloadAssetBundleImmediately = false)
			where AssetType : UnityEngine.Object
		{
			yield return LoadAllOnFrame(assetBundleName);

			AssetBundle ab = Find(assetBundleName);

			if (null == ab)
			{
				GeLogger.Warning("failed to load assetbundle : " + assetBundleName);
				yield break;
			}

			if (unloadAssetBundleImmediately)
			{
				UnloadAll(assetBundleName);
				yield return null;
			}
		}

		/// <summary>
		/// Reads every asset that loads as AssetType. A failure partway through is logged, and the
		/// assets gathered so far are returned.
		/// </summary>
		private Dictionary<string, AssetType> GetAssets<AssetType>(AssetBundle assetBundle)
			where AssetType : UnityEngine.Object
		{
			var assets = new Dictionary<string, AssetType>();
			try
			{
				foreach (var name in assetBundle.GetAllAssetNames())
				{
					var asset = assetBundle.LoadAsset<AssetType>(name);
					if (null != asset)
					{
						assets.Add(name, asset);
					}
				}
			}
			catch (Exception e)
			{
				GeLogger.Error(e);
			}
			return assets;
		}

		/// <summary>
		/// Returns null unless the bundle contains assetName and the load succeeds; an absent name
		/// is only logged at debug level.
		/// </summary>
		private AssetType GetAsset<AssetType>(string assetName, AssetBundle assetBundle)
			where AssetType : UnityEngine.Object
		{
			AssetType result = default(AssetType);
			if (assetBundle.Contains(assetName))
			{
				try
				{
					result = assetBundle.LoadAsset<AssetType>(assetName);
					if (result == null)
					{
						GeLogger.Warning("asset:" + assetName + " is null...");
					}
				}
				catch (Exception e)
				{
					GeLogger.Error(e);
				}
			}
			else
			{
				GeLogger.Debug("assetName:" + assetName + " is not in assetBundle");
			}
			return result;
		}

		public string[] GetAllAssetNames(string assetBundleName)
		{
			var ab = Find(assetBundleName);
			if (ab != null)
			{
				return ab.GetAllAssetNames();
			}
			return new string[] { };
		}

		/// <summary>
		/// Unlike LoadAssets, returns an empty list instead of null on failure, and keeps any asset
		/// whose loaded object casts to T.
		/// </summary>
		public async Task<List<Asset<T>>> LoadAllAssets<T>(string assetBundleName, bool unloadAssetBundleImmediately = false) where T : class
		{
			var result = new List<Asset<T>>();
			var ab = await LoadAll(assetBundleName);

			if (ab == null)
			{
				return result;
			}

			var assetNames = ab.GetAllAssetNames();
			foreach (var assetName in assetNames)
			{
				var asset = ab.LoadAsset(assetName) as T;
				if (asset != null)
				{
					result.Add(new Asset<T>() { data = asset, name = assetName });
				}
			}

			if (unloadAssetBundleImmediately)
			{
				UnloadAll(assetBundleName);
			}

			return result;
		}

		/// <summary>
		/// The encrypted bundle is expected to hold a TextAsset as its first asset. The asset is
		/// copied with Instantiate before Unload(true) destroys the bundle's own objects, so its
		/// bytes stay readable for decryption; the copy is destroyed afterwards.
		/// </summary>
		private byte[] DecryptTextBytes(AssetBundle encrypted)
		{
			var assetName = encrypted.GetAllAssetNames()[0];
			var encryptedAsset = encrypted.LoadAsset<TextAsset>(assetName);
			if (encryptedAsset == null)
			{
				throw new Exception("bundle.name:" + encrypted.name + " inner asset is null");
			}
			TextAsset origin = (TextAsset)Instantiate(encryptedAsset);
			encrypted.Unload(true);
			var raw = new AssetBundleEncrypter().Decrypt(origin.bytes);

			Destroy(origin);
			
			return raw;
		}
		
		private async Task<AssetBundle> DecryptAssetBundle(AssetBundle encrypted)
		{
			//encryptedをdecryptedに復号化する
			byte[] raw = DecryptTextBytes(encrypted);
				
			// The decrypted bytes are loaded as a bundle from memory. A null result throws, and
			// DownloadAssetBundle turns that into an error result.
			var resultDecrypted = AssetBundle.LoadFromMemoryAsync(raw);
			await resultDecrypted;
			AssetBundle decrypted = resultDecrypted.assetBundle;
			if (decrypted == null)
			{
				throw new Exception("AssetBundle.LoadFromMemoryAsync fail");
			}

			return decrypted;
		}

		/// <summary>
		/// Coroutine version that writes the decrypted bundle back into the given result, so the
		/// caller caches it from there.
		/// </summary>
		private IEnumerator DecryptAssetBundleOnCoroutine(AssetBundleDownloader.DownloadResult result)
		{
			//encryptedをdecryptedに復号化する
			byte[] raw = DecryptTextBytes(result.AssetBundle);
				
			AssetBundleCreateRequest request = AssetBundle.LoadFromMemoryAsync(raw);
			yield return request;
			result.AssetBundle = request.assetBundle;
		}

		/// <summary>
		/// Queues a name for RunBulkLoad, with its URL at the matching index.
		/// </summary>
		public void AddRequest(string assetName, string assetUrl)
		{
			downloadTargets.Add(assetName);
			downloadTargetUrls.Add(assetUrl);
		}

		public void AddRequests(IEnumerable<string> assetNameList, IEnumerable<string>assetUrlList)
		{
			// Nothing is added if either sequence is empty; otherwise both are appended as given
			// and pair up by position.
			if (!assetNameList.Any() || !assetUrlList.Any()) return;
			downloadTargets.AddRange(assetNameList);
			downloadTargetUrls.AddRange(assetUrlList);
		}

		/// <summary>
		/// Removes the first entry with this name from both lists at the same index, which keeps
		/// them aligned.
		/// </summary>
		public bool RemoveRequest(string assetName)
		{
			var index = downloadTargets.IndexOf(assetName);
			if (index >= 0)
			{
				downloadTargets.RemoveAt(index);
				downloadTargetUrls.RemoveAt(index);

				return true;
			}
			return false;
		}

		public void RemoveAllRequest()
		{
			downloadTargets.Clear();
			downloadTargetUrls.Clear();
		}

		/// <summary>
		/// Starts a download coroutine for each queued name, waits for all of them, then moves each
		/// result into the cache, decrypting where needed. notice(true) is called at the end, and
		/// also when the manifest is missing.
		/// </summary>
		public IEnumerator RunBulkLoad<AssetType>(Action<bool> notice, int lumpConnects = 4)
		{
			if (null == manifest)
			{
				notice(true);
				yield break;
			}

			int finishCount = 0;
			for (int i = 0; i < downloadTargets.Count; i++)
			{
				var hash = manifest.GetAssetBundleHash(downloadTargets[i]);
				// Results are stored in DownloadResults under the name from downloadTargets[i],
				// which the lookup below also uses.
				StartCoroutine(_downloader.DownloadAssetBundleOnCoroutine(FileUrl(downloadTargets[i]), downloadTargets[i], hash, null, null,
					(result) => {
						finishCount++;
					}));

				// Yields one frame after starting the items at index lumpConnects, 2 ×
				// lumpConnects and so on. With 4, indices 0 through 4 start in the first frame,
				// then four start per frame. lumpConnects must be positive, since it is a divisor.
				if (i % lumpConnects == 0 && i > 0)
				{
					yield return null;
				}
			}

			//ここで落ち着くまで待つ、終わらないといけない
			while (finishCount < downloadTargets.Count)
			{
				yield return null;
			}

			for (int i = 0; i < downloadTargets.Count; i++)
			{
				// Each completed download left its result under the target name; the result is
				// read and removed before caching.
				var result = _downloader.DownloadResults[downloadTargets[i]];
				RemoveResult(downloadTargets[i]);
				if (null != result.AssetBundle)
				{
					if (assetType == AssetBundleConfig.AssetType.EncryptedDefault ||
					 assetType == AssetBundleConfig.AssetType.EncryptedAnimation)
					{
						yield return DecryptAssetBundleOnCoroutine(result);
					}

					assetBundles.Add(downloadTargets[i], result.AssetBundle);
				}
			}

			notice(true);
		}

		/// <summary>
		/// Reads only from a bundle that is already cached, and returns null if it is not loaded.
		/// </summary>
		public AssetType GetLoadedAsset<AssetType>(string assetBundleName, string assetName)
			where AssetType : UnityEngine.Object
		{
			AssetBundle ab = Find(assetBundleName);
			if (null == ab) return default(AssetType);
			return GetAsset<AssetType>(assetName, ab);
		}

		/// <summary>
		/// Runs the load as a nested coroutine and receives the bundle through the callback, then
		/// reads its first asset. endCallBack runs at the end, on failure as well.
		/// </summary>
		public IEnumerator LoadAssetCoroutine<AssetType>(string assetBundleName, bool unloadAssetBundleImmediately = false, System.Action<AssetType> callback = null, Action endCallBack = null)
			where AssetType : UnityEngine.Object
		{
			AssetBundle ab = null;
			yield return StartCoroutine(LoadAllCoroutine(assetBundleName, null, result => ab = result));

			if (null == ab)
			{
				GeLogger.Warning("failed to load assetbundle : " + assetBundleName);
				endCallBack?.Invoke();
				yield break;
			}

			var assetName = ab.GetAllAssetNames().FirstOrDefault();
			var loadedAsset = GetAsset<AssetType>(assetName, ab);
			if (unloadAssetBundleImmediately)
			{
				UnloadAll(assetBundleName);
			}

			callback?.Invoke(loadedAsset);
			endCallBack?.Invoke();
		}

		public IEnumerator LoadAllCoroutine(string assetBundleName, AssetBundleDownloader.DownloadProgressCallback progressCallback = null, Action<AssetBundle> callback = null)
		{
			// StartCoroutine on this component runs the set load, and yielding the returned
			// Coroutine waits for it to finish.
			yield return StartCoroutine(LoadAllCoroutine(new string[] { assetBundleName }, progressCallback));
			callback?.Invoke(Find(assetBundleName));
		}
		
		/// <summary>
		/// Coroutine counterpart of LoadAll: the same set of names plus unloaded dependencies,
		/// loaded one after another.
		/// </summary>
		public IEnumerator LoadAllCoroutine(ICollection<string> assetBundleNames, AssetBundleDownloader.DownloadProgressCallback progressCallback = null)
		{
			var targetAssetBundleNames = new HashSet<string>();
			foreach (var assetBundleName in assetBundleNames)
			{
				targetAssetBundleNames.Add(assetBundleName);
				AddRequiredDependencies(targetAssetBundleNames, assetBundleName);
			}
			yield return StartCoroutine(LoadOnFrame(targetAssetBundleNames, progressCallback));
		}

		/// <summary>
		/// Loads without unloading, so the bundle is still cached for the read below, and unloads
		/// afterwards only if asked. endCallBack runs on success and on failure; callback runs only
		/// on success.
		/// </summary>
		public IEnumerator LoadAssetOnCoroutine<AssetType>(string assetBundleName, string assetName, bool unloadAssetBundleImmediately = false, Action endCallBack = null, Action<AssetType> callback = null)
			where AssetType : UnityEngine.Object
		{
			string loadAssetName = assetName;
			
			yield return LoadAssetOnFrame<AssetType>(assetBundleName, assetName);

			AssetBundle ab = Find(assetBundleName);

			if (null != ab && !ab.Contains(assetName))
			{
				// When the bundle does not hold assetName, loadAssetName becomes the last name
				// the bundle reports.
				foreach (var name in ab.GetAllAssetNames())
				{
					loadAssetName = name;
				}
			}
			
			var asset = ab != null ? ab.LoadAsset<AssetType>(loadAssetName) : null;
			if (null == asset)
			{
				GeLogger.Warning("failed to load assetbundle : " + assetBundleName);
				endCallBack?.Invoke();
				yield break;
			}

			if (unloadAssetBundleImmediately)
			{
				UnloadAll(assetBundleName);
				yield return null;
			}

			callback?.Invoke(asset);
			endCallBack?.Invoke();
		}

		#endregion
	}
}
