/*
 * Describes a trimmed guardian standing image by its resource id. GuardianImageConfig turns the id
 * into bundle and asset names, and ImageSettingBase does the loading.
 */
namespace Gemini
{
	using Gemini.Config;
	using Gemini.Resource;
	using UnityEngine;

    public class GuardianStandTrimImageSetting : ImageSettingBase
    {
		[SerializeField]
		public string					resourceId;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		GuardianStandTrimImageSetting() 
        {
		}

		/// <summary>
		/// Always builds a fresh instance and stores the id as given, without any checks.
		/// </summary>
		public static GuardianStandTrimImageSetting CreateInstance(string resourceId)
		{
			GuardianStandTrimImageSetting setting = ScriptableObject.CreateInstance<GuardianStandTrimImageSetting>();
			setting.resourceId = resourceId;

			return setting;
		}

		protected override ImageManager.TextureType GetTextureType() {
			return ImageManager.TextureType.GuardianStandTrim;
		}

		protected override string GetAssetBundleName() {
			return GuardianImageConfig.GetStandTrimAssetBundleName(resourceId);
		}

		protected override string GetAssetName() {
			return GuardianImageConfig.GetStandTrimAssetName(resourceId);
		}
	}
}
