/*
 * Holds five serialized AssetBundleLoaderCore instances, one per asset category and encryption
 * setting, and exposes each through a read-only property. Initialize hands one shared
 * AssetBundleDownloader to four of them in turn. DirectDownload routes a file path to one loader's
 * Cache call, either by an explicit AssetType plus encrypted flag or by matching the path's
 * prefix. The static FixShaderLink walks a GameObject hierarchy and rebinds materials to the
 * shader that Shader.Find returns under the same name. For a replaced Spine/Skeleton shader, it
 * uses ReserveUnloadShader to unload the old shader one frame later.
 */
using GeServerAgent.Utility;
using UnityEngine;
using UniRx;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;


namespace Gemini.Resource
{
    [Prefab("AssetBundle/AssetBundleLoader", true)]
    public class AssetBundleLoader : SingletonMonoBehaviour<AssetBundleLoader>
    {
        [SerializeField]
        AssetBundleLoaderCore loaderForDefaultAssets = null;
        [SerializeField]
        AssetBundleLoaderCore loaderForAnimationAssets = null;
        [SerializeField]
        AssetBundleLoaderCore loaderForSoundAssets = null;
        [SerializeField]
        AssetBundleLoaderCore loaderForEncryptedDefaultAssets = null;
        [SerializeField]
        AssetBundleLoaderCore loaderForEncryptedAnimationAssets = null;

        public AssetBundleLoaderCore LoaderForDefault
        {
            get { return this.loaderForDefaultAssets; }
        }

        public AssetBundleLoaderCore LoaderForAnimation
        {
            get { return this.loaderForAnimationAssets; }
        }

        public AssetBundleLoaderCore LoaderForSound
        {
            get { return this.loaderForSoundAssets; }
        }

        public AssetBundleLoaderCore LoaderForEncryptedDefault
        {
            get { return this.loaderForEncryptedDefaultAssets; }
        }

        public AssetBundleLoaderCore LoaderForEncryptedAnimation
        {
            get { return this.loaderForEncryptedAnimationAssets; }
        }

        /// <summary>
        /// Created with the component and passed to the four loaders that Initialize prepares, so
        /// they all use this one downloader instance.
        /// </summary>
        private AssetBundleDownloader _downloader = new AssetBundleDownloader();

        /// <summary>
        /// Awaits each loader's Initialize before starting the next, so the loaders run one after
        /// another rather than concurrently, and an exception from one stops the rest.
        /// </summary>
        public async Task Initialize()
        {
            await this.loaderForDefaultAssets.Initialize(this._downloader);
            await this.loaderForAnimationAssets.Initialize(this._downloader);
            await this.loaderForEncryptedDefaultAssets.Initialize(this._downloader);
            await this.loaderForEncryptedAnimationAssets.Initialize(this._downloader);
        }

        /// <summary>
        /// Recurses depth-first through obj and all its descendants. A material whose shader name
        /// Shader.Find cannot resolve keeps its current shader, and only the MeshRenderer branch
        /// logs that case.
        /// </summary>
        public static void FixShaderLink(GameObject obj)
        {
            if (null == obj)
            {
                GeLogger.Warning("[FixShaderLink] parameter obj is null");
                return;
            }

            Renderer otherRenderer = obj.GetComponent<Renderer>();
            // The generic Renderer branch only handles renderer types other than the three handled
            // below, so no material is processed twice here.
            Material material = (otherRenderer == null || otherRenderer is MeshRenderer || otherRenderer is SkinnedMeshRenderer || otherRenderer is ParticleSystemRenderer) ? null : otherRenderer.sharedMaterial;
            if (material != null && material.shader != null)
            {
                Shader foundShader = Shader.Find(material.shader.name);
                if (foundShader != null)
                {
                    material.shader = foundShader;
                }
            }

            MeshRenderer meshRenderer = obj.GetComponent<MeshRenderer>();
            if (meshRenderer != null && meshRenderer.sharedMaterials != null)
            {
                IEnumerable<Material> materials = from rm in meshRenderer.sharedMaterials where rm != null && rm.shader != null select rm;
                foreach (Material m in materials)
                {
                    Shader latestShader = Shader.Find(m.shader.name);
                    if (latestShader != null)
                    {
                        // The old Spine/Skeleton shader is captured before reassignment so it can
                        // be unloaded once the material no longer points at it.
                        if (m.shader.name == "Spine/Skeleton")
                        {
                            ReserveUnloadShader(obj, m, m.shader);
                        }

                        m.shader = latestShader;
                    }
                    else
                    {
                        GeLogger.Error("Shader : " + m.shader.name + " is not found.");
                    }
                }
            }

            SkinnedMeshRenderer skinnedMeshRenderer = obj.GetComponent<SkinnedMeshRenderer>();
            if (skinnedMeshRenderer != null && skinnedMeshRenderer.sharedMaterials != null)
            {
                IEnumerable<Material> materials = from sm in skinnedMeshRenderer.sharedMaterials where sm != null && sm.shader != null select sm;
                foreach (Material m in materials)
                {
                    Shader latestShader = Shader.Find(m.shader.name);
                    if (latestShader != null)
                    {
                        m.shader = latestShader;
                    }
                }
            }

            ParticleSystemRenderer psRenderer = obj.GetComponent<ParticleSystemRenderer>();
            if (psRenderer != null && psRenderer.sharedMaterial != null && psRenderer.sharedMaterial.shader != null)
            {
                Shader psShader = Shader.Find(psRenderer.sharedMaterial.shader.name);
                if (psShader != null)
                {
                    psRenderer.sharedMaterial.shader = psShader;
                }
            }

            // Enumerating a Transform yields only its direct children; the recursive call covers
            // the deeper levels.
            foreach (Transform child in obj.transform)
            {
                FixShaderLink(child.gameObject);
            }
        }

        /// <summary>
        /// Records the old shader's instance ID now and waits one frame via UniRx's TimerFrame. It
        /// then unloads oldShader only if the material's shader instance has changed. AddTo ties
        /// the subscription to obj, so destroying obj before that frame passes disposes it and
        /// nothing is unloaded.
        /// </summary>
        public static void ReserveUnloadShader(GameObject obj, Material material, Shader oldShader)
        {
            int targetId = oldShader.GetInstanceID();
            UniRx.Observable.TimerFrame(1)
                .Subscribe(_ =>
                {
                    if (material.shader.GetInstanceID() != targetId)
                    {
                        Resources.UnloadAsset(oldShader);
                    }
                })
                .AddTo(obj);
        }

        /// <summary>
        /// When assetType is set, the encrypted flag chooses between the plain and encrypted
        /// loader, and filePath is passed through unchanged. When assetType is null, the encrypted
        /// flag is ignored and the loader and relative path are inferred from the prefix. onFinally
        /// is handed to Cache as is.
        /// </summary>
        public async Task DirectDownload(string filePath, AssetType? assetType, bool encrypted, Action onFinally = null)
        {
            GeLogger.Debug("filePath:" + filePath);
            if (assetType.HasValue)
            {
                switch (assetType.Value)
                {
                    case AssetType.Default:
                        if (encrypted)
                        {
                            await loaderForEncryptedDefaultAssets.Cache(filePath, onFinally);
                        }
                        else
                        {
                            await loaderForDefaultAssets.Cache(filePath, onFinally);
                        }
                        break;

                    case AssetType.Animation:
                        if (encrypted)
                        {
                            await loaderForEncryptedAnimationAssets.Cache(filePath, onFinally);
                        }
                        else
                        {
                            await loaderForAnimationAssets.Cache(filePath, onFinally);
                        }
                        break;
                }
            }
            else
            {
                // For example, "public/animation_assets/Android/foo" goes to the animation loader
                // as "foo". Any other path under public/e_assets/ has the encrypted default
                // prefix's length cut off. Everything else has the length of
                // public/assets/Android/ removed.
                if (filePath.StartsWith("public/e_assets/"))
                {
                    if (filePath.StartsWith("public/e_assets/animation_assets/Android/"))
                    {
                        await loaderForEncryptedAnimationAssets.Cache(filePath.Substring("public/e_assets/animation_assets/Android/".Length), onFinally);
                    }
                    else
                    {
                        await loaderForEncryptedDefaultAssets.Cache(filePath.Substring("public/e_assets/default_assets/Android/".Length), onFinally);
                    }
                }
                else if (filePath.StartsWith("public/animation_assets/Android/"))
                {
                    await loaderForAnimationAssets.Cache(filePath.Substring("public/animation_assets/Android/".Length), onFinally);
                }
                else
                {
                    await loaderForDefaultAssets.Cache(filePath.Substring("public/assets/Android/".Length), onFinally);
                }
            }
        }
        /// <summary>
        /// Covers only the default and animation categories; DirectDownload does nothing for a
        /// value outside its switch cases.
        /// </summary>
        public enum AssetType
        {
            Default,
            Animation,
        }
    }
}
