/*
 * Loads SpriteAtlas assets through the encrypted default bundle loader and keeps them in a
 * capacity-limited cache keyed by asset name. A later request for the same atlas, and for the
 * sprites in it, reuses the loaded object. LoadSpriteAtlas fills the cache, and GetSpriteAtlas
 * only reads it.
 */
using Gemini.Config;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.U2D;

namespace Gemini.Resource
{
	/// <summary>
	/// SpriteAtlasのロード用クラス
	/// <para><see cref="SpriteAtlasManager"/>を初期化します</para>
	/// <para>キャッシュ機能があるのは、SpriteAtlasは同じだと、Spriteも同じだから</para>
	/// </summary>
	[Prefab("ResourceManager/SpriteAtlasManager", true)]
	public class SpriteAtlasManager : ManagerBase<SpriteAtlasManager>
	{
		private ObjectCache<string, SpriteAtlas> _cache
			= new ObjectCache<string, SpriteAtlas>(SpriteAtlasConfig.SpriteAtlasCacheCapacity);

		protected override AssetBundleLoaderCore MyAssetBundleLoader
		{
			get { return AssetBundleLoader.Instance.LoaderForEncryptedDefault; }
		}

		/// <summary>
		/// SpriteAtlasManagerの初期化
		/// </summary>
		public void Bind()
		{
		}

		/// <summary>
		/// SpriteAtlasをロードする
		/// </summary>
		/// <param name="assetBundleName">AssetBundle名</param>
		/// <param name="assetName">AssetName</param>
		/// <returns>ロードしたSpriteAtlasデータ</returns>
		public async Task<SpriteAtlas> LoadSpriteAtlas(string assetBundleName, string assetName)
		{
			// A cached entry that is null, including an atlas that has been destroyed, counts as a
			// miss and is loaded again.
			if (_cache.TryGetValue(assetName, out var spriteAtlas) && null != spriteAtlas)
			{
				return spriteAtlas;
			}
			else
			{
				spriteAtlas = await LoadFromAssetBundle<SpriteAtlas>(assetBundleName, assetName, true);

				// Failed loads are logged and not cached, so the next call tries the bundle again.
				if (spriteAtlas == null)
				{
					GeServerAgent.Utility.GeLogger.Warning("spriteAtlas:" + assetName + " is null...");
					return null;
				}
				_cache.Add(assetName, spriteAtlas);
			}

			return spriteAtlas;
		}

		/// <summary>
		/// ロードしたキャッシュからSpriteAtlasを取得する
		/// </summary>
		/// <param name="assetName">取得するSpriteAtlasのアセット名</param>
		/// <returns>取得したSpriteAtlasのデータ</returns>
		public SpriteAtlas GetSpriteAtlas(string assetName)
		{
			SpriteAtlas spriteAtlas = null;
			// Never loads anything; it returns null for any name not held in the cache.
			if (_cache.TryGetValue(assetName, out spriteAtlas))
			{
				return spriteAtlas;
			}
			else
			{
				return null;
			}
		}
	}
}
