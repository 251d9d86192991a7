/*
 * Describes a guardian standing image by its resource id. GuardianImageConfig maps that id to the
 * bundle name and asset name that ImageSettingBase loads. CreateInstance returns an entry from a
 * small static cache when one exists for the id, and otherwise a new instance.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using GeServerAgent.Utility;
using Gemini.Config;
using Gemini.Resource;

namespace Gemini
{
	public class GuardianStandImageSetting : ImageSettingBase
	{
		[SerializeField]
		public string resourceId;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		GuardianStandImageSetting()
		{
		}

		public static GuardianStandImageSetting CreateInstance(string resourceId)
		{
			// A null or empty id yields a fresh instance whose resourceId stays null.
			if (string.IsNullOrEmpty(resourceId))
			{
				return ScriptableObject.CreateInstance<GuardianStandImageSetting>();
			}

			GuardianStandImageSetting setting = null;
			if( !_cache.TryGetValue(resourceId, out setting ) )
			{
				setting = ScriptableObject.CreateInstance<GuardianStandImageSetting>();
				setting.resourceId = resourceId;
			}
			return setting;
		}

		protected override ImageManager.TextureType GetTextureType() {
			return ImageManager.TextureType.GuardianStand;
		}

		protected override string GetAssetBundleName() {
			return GuardianImageConfig.GetStandAssetBundleName(resourceId);
		}

		protected override string GetAssetName() {
			return GuardianImageConfig.GetStandAssetName(resourceId);
		}

		/// <summary>
		/// Follows the same path as the base lazy load: it resolves the texture type and names,
		/// then hands the Image and callback to ImageManager. enableCache is not passed on, and
		/// errors are logged and rethrown.
		/// </summary>
		public void LazyLoad(Image image, bool enableCache, System.Action<Image> callback) {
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

		static ObjectCache<string, GuardianStandImageSetting> _cache = new ObjectCache<string, GuardianStandImageSetting>(10);
	}
}
