/*
 * Common base for the image settings: a subclass only names its texture type, asset bundle and
 * asset, and the methods here turn that into sprite loads through ImageManager.Instance. The
 * awaited loads all go through LoadToBase, which picks the asset-bundle or Uri route from Loading.
 * LoadToBase returns null instead of calling the manager when a needed name is empty. Callers can
 * await a sprite, put it on an Image or SpriteRenderer, preload it, or queue it with AddRequest
 * and later run BulkLoadOnCoroutine.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Resource;
using Gemini.Config;

namespace Gemini
{
	using System;
	using GeServerAgent.Utility;
    using System.Collections;

    /// <summary>
    /// Imageの情報.
    /// </summary>
    public abstract class ImageSettingBase : ScriptableObject, IImageSetting
	{
        /// <summary>
        /// AssetBundle is the first member, so a setting whose Loading is never set loads from a
        /// bundle.
        /// </summary>
        public enum LoadingType
        {
            AssetBundle,
            Uri
        }
        
		/// <summary>
		/// テクスチャのキャッシュの種類を取得.
		/// </summary>
		/// <returns>テクスチャのキャッシュの種類</returns>
		abstract protected ImageManager.TextureType GetTextureType();
		
		abstract protected string GetAssetBundleName();
		abstract protected string GetAssetName();

		public void LazyLoadTo(Image image, bool enableCache = true, System.Action<Image> callback = null) {
			LazyLoadToBase(image, enableCache = true, callback);
		}

		public void LazyLoadTo( SpriteRenderer spriteRenderer,bool enableCache = true) {
			// The task is not awaited, so this method returns before the sprite is set.
			LoadTo(spriteRenderer, enableCache).ConfigureAwait(false);
		}

		public async Task LoadTo(SpriteRenderer spriteRenderer,bool enableCache=true)	{
			Sprite sprite = await LoadToBase(enableCache);
			if( null == sprite ) {
				return;
			}

			// Checked after the await because the renderer may have been destroyed while the
			// sprite loaded; a destroyed Unity object compares equal to null.
			if( null == spriteRenderer ) {
				return;
			}

			spriteRenderer.sprite = sprite;
		}

		public async Task LoadTo(Image image, bool enableCache = true)	{
			// The Image is hidden while loading and shown again even when no sprite came back, in
			// which case it keeps its earlier sprite.
			image.enabled = false;
				Sprite sprite = await LoadToBase(enableCache);
			if( null == image ) {
				return;
			}
			image.enabled = true;
			if( null == sprite ) {
				return;
			}

			image.preserveAspect = true;	//< アスペクトは保持する.
			image.sprite = sprite;
		}

		/// <summary>
		/// A temporary load keeps the sprite out of the shared cache; the caller holds it for as
		/// long as it needs it.
		/// </summary>
		public async Task<Sprite> Load( bool enableCache = true, bool isTemporaryCache = false ) {
			// For example, Load(true, true) calls LoadToBase(false); only Load(true, false) loads
			// with caching on.
			return await LoadToBase(enableCache && !isTemporaryCache);
		}

		Task<Sprite> IImageSetting.Load(bool enableCache) {
			// Interface callers can't ask for a temporary load, because this always leaves
			// isTemporaryCache false.
			return Load(enableCache);
		}

		/// <summary>
		/// 事前呼出.
		/// </summary>
		public async Task Preload() {
			await LoadToBase(true);
		}

        public virtual Sprite GetCachedSprite()
        {
            // Reads ImageManager's store without loading anything; the key is the asset name and
            // texture type, not the bundle name.
            return ImageManager.Instance.GetSprite(GetAssetName(), GetTextureType());
        }

		protected virtual async Task<Sprite> LoadToBase(bool enableCache) {
			try {
                // The Uri route calls GetUri, which returns an empty string unless a subclass
                // overrides it, so without an override it yields null.
                switch(this.Loading)
                {
                    case LoadingType.AssetBundle:
                    {
                        var bundlePath = GetAssetBundleName();
                        if (string.IsNullOrEmpty(bundlePath)) {
                            return null;
                        }
                        var path = GetAssetName();
                        if (string.IsNullOrEmpty(path)) {
                            return null;
                        }

                        return await ImageManager.Instance.LoadSprite(bundlePath, path, enableCache, GetTextureType());
                    }
                    case LoadingType.Uri:
                    {
                        var uri = GetUri();
                        if (string.IsNullOrEmpty(uri)) {
                            return null;
                        }
                        return await ImageManager.Instance.LoadSprite(uri, enableCache, GetTextureType());
                    }
                    default:
                        return null;
                }
			} catch (Exception e) {
				GeLogger.Error(e);
				throw;
			}
		}

        /// <summary>
        /// Always takes the asset-bundle route, whatever Loading is set to.
        /// </summary>
        public IEnumerator LoadOnCoroutine(bool enableCache = true, bool isLowQuality = false)
        {
            var bundlePath = GetAssetBundleName();
            if (string.IsNullOrEmpty(bundlePath))
            {
                yield break;
            }
            var path = GetAssetName();
            if (string.IsNullOrEmpty(path))
            {
                yield break;
            }
            yield return ImageManager.Instance.LoadSpriteCoroutine(bundlePath, path, enableCache, GetTextureType());
            // A low-quality load samples the cached texture by nearest point instead of filtering it.
            var sprite = isLowQuality ? GetCachedSprite() : null;
            // The point filter is set on the texture object, so every sprite drawn from that
            // texture is affected.
            if (sprite != null && sprite.texture != null)
            {
                sprite.texture.filterMode = FilterMode.Point;
            }
        }

        /// <summary>
        /// Only queues this sprite with ImageManager, after the same empty-name checks that
        /// LoadToBase makes.
        /// </summary>
        public void AddRequest()
        {
            var bundlePath = GetAssetBundleName();
            if (string.IsNullOrEmpty(bundlePath))
            {
                return;
            }
            var path = GetAssetName();
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            ImageManager.Instance.AddLoadRequestSprites(bundlePath, path, GetTextureType());
        }

        /// <summary>
        /// Uses none of this instance's names; it runs ImageManager's bulk load with just the cache
        /// flag, so call it after the AddRequest calls it should cover.
        /// </summary>
        public IEnumerator BulkLoadOnCoroutine(bool enableCache)
        {
            yield return ImageManager.Instance.BulkLoadSprites(enableCache);
        }
        
        public string GetAssetNamePath()
        {
            return GetAssetName();
        }

        protected virtual string GetUri()
        {
            return string.Empty;
        }

        public LoadingType Loading { get; set; }

        /// <summary>
        /// Unlike LoadToBase, this passes the names to ImageManager without checking for empty
        /// values and does not use enableCache. Errors are logged and rethrown.
        /// </summary>
        virtual protected void LazyLoadToBase(Image image, bool enableCache, System.Action<Image> callback = null) {
			try {
				ImageManager.TextureType textureType = GetTextureType();
				string bundlePath = GetAssetBundleName();
				string assetPath = GetAssetName();

				ImageManager.Instance.LazyLoadSprite(image, bundlePath, assetPath, textureType, callback);
			} catch (Exception e) {
				GeLogger.Error(e);
				throw;
			}
		}
    }
}
