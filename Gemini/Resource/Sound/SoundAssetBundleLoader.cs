/*
 * Loads sound clips from asset bundles instead of URLs and keeps the same loader interface as the
 * file loaders. The base class holds a bundle name, an asset name and the AssetBundleLoaderCore
 * that does the loading. The BGM, jingle and SE subclasses differ only in which config class turns
 * an asset path into those names.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Gemini.Config;

namespace Gemini.Resource.Sound
{
    public abstract class SoundAssetBundleLoader : ISoundResourceLoader
    {
        private string assetBundleName { get; }
        private string assetName { get; }

        private AssetBundleLoaderCore assetBundleLoader;
        protected ISoundResource resource;

        public ISoundResource Resource { get => resource; }

        protected SoundAssetBundleLoader(string assetBundleName, string assetName, AssetBundleLoaderCore loader)
        {
            this.assetBundleName = assetBundleName;
            this.assetName = assetName;
            assetBundleLoader = loader;
        }


        /// <summary>
        /// 装飾される前のアセットパス
        /// </summary>
        public string Key
        {
            get { return assetName; }
        }


        public async Task<ISoundResource> LoadAsync()
        {
            // A null clip returns null instead of an empty resource.
            var clip = await assetBundleLoader.LoadAsset<UnityEngine.AudioClip>(assetBundleName, assetName, true);
            if (clip != null)
            {
                return new AudioClipResource(Key, clip);
            }
            else
            {
                return null;
            }
        }

        public async Task DownloadToLocalCacheAsync()
        {
            await assetBundleLoader.Cache(assetBundleName, null, null);
        }

        /// <summary>
        /// Yields one frame and loads nothing, so Resource stays unset when this path is used.
        /// </summary>
        public IEnumerator LoadOnFrame()
        {
            yield return null;
        }

        public bool HasLocalCache()
        {
            // Always false, so callers checking this never treat a bundle sound as already cached.
            return false;
        }
    }

    public class BgmAssetBundleLoader : SoundAssetBundleLoader
    {
        /// <summary>
        /// Bundle and asset names come from BgmConfig, and loading goes through the default loader
        /// of the AssetBundleLoader singleton.
        /// </summary>
        public BgmAssetBundleLoader(string assetPath)
         : base(BgmConfig.GetAssetBundleName(assetPath), BgmConfig.GetAssetName(assetPath), SingletonMonoBehaviour<AssetBundleLoader>.Instance.LoaderForDefault)
        { }
    }

    public class JingleAssetBundleLoader : SoundAssetBundleLoader
    {
        /// <summary>
        /// Like the BGM loader, but the names come from JingleConfig.
        /// </summary>
        public JingleAssetBundleLoader(string assetPath)
         : base(JingleConfig.GetAssetBundleName(assetPath), JingleConfig.GetAssetName(assetPath), SingletonMonoBehaviour<AssetBundleLoader>.Instance.LoaderForDefault)
        { }

    }

    public class SeAssetBundleLoader : SoundAssetBundleLoader
    {
        /// <summary>
        /// Like the BGM loader, but the names come from SEConfig.
        /// </summary>
        public SeAssetBundleLoader(string assetPath)
         : base(SEConfig.GetAssetBundleName(assetPath), SEConfig.GetAssetName(assetPath), SingletonMonoBehaviour<AssetBundleLoader>.Instance.LoaderForDefault)
        { }
    }
}
