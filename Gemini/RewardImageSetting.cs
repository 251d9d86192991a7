/*
 * Describes a reward icon by resource id. RewardImageConfig gives the bundle and asset names that
 * ImageSettingBase loads.
 */
namespace Gemini
{
	using Gemini.Config;
	using Gemini.Resource;
	using UnityEngine;

    public class RewardImageSetting : ImageSettingBase	{
		public string                       iconResourceId;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		RewardImageSetting() 
        {
		}

		/// <summary>
		/// Returns a fresh instance on each call. The public field can be changed afterwards, and
		/// later loads use the new value because names are resolved only when a load asks for them.
		/// </summary>
		public static RewardImageSetting CreateInstance(string iconResourceId)
		{
			RewardImageSetting setting = ScriptableObject.CreateInstance<RewardImageSetting>();
			setting.iconResourceId = iconResourceId;

			return setting;
		}

		protected override ImageManager.TextureType GetTextureType() {
            return ImageManager.TextureType.Reward;
		}

		protected override string GetAssetBundleName() {
			return RewardImageConfig.GetAssetBundleName(iconResourceId);
		}

		protected override string GetAssetName() {
			return RewardImageConfig.GetAssetName(iconResourceId);
		}
	}
}
