/*
 * Describes a login bonus title image by name. LoginBonusImageConfig maps the name to the bundle
 * and asset names that ImageSettingBase loads.
 */
namespace Gemini
{
	using Gemini.Config;
	using Gemini.Resource;
	using UnityEngine;

    public class LoginBonusTitleImageSetting : ImageSettingBase
	{
		/// <summary>
		/// Private and set only by CreateInstance. It starts as an empty string, but a null passed
		/// to CreateInstance replaces it.
		/// </summary>
		private string          imageName = "";

        LoginBonusTitleImageSetting()
        {
        }

        public static LoginBonusTitleImageSetting CreateInstance(string imageName)
        {
            LoginBonusTitleImageSetting imageSetting = ScriptableObject.CreateInstance<LoginBonusTitleImageSetting>();
            imageSetting.imageName = imageName;

            return imageSetting;
        }

        protected override string GetAssetBundleName()
        {
            return LoginBonusImageConfig.GetTitleAssetBundleName(imageName);
        }

        protected override string GetAssetName()
        {
            return LoginBonusImageConfig.GetTitleAssetName(imageName);
        }

        protected override ImageManager.TextureType GetTextureType()
        {
            return ImageManager.TextureType.LoginBonusTitle;
        }
    }
}
