/*
 * Describes a login popup image by path. LoginPopupImageConfig turns the path into either a bundle
 * and asset name or a Uri. It is the only setting here that overrides GetUri, so it is the one
 * that can load through LoadingType.Uri.
 */
namespace Gemini
{
	using Gemini.Config;
	using Gemini.Resource;
	using UnityEngine;

    public class LoginPopupImageSetting : ImageSettingBase
	{
        private string          imagePath;

        LoginPopupImageSetting() 
        {
		}

        public static LoginPopupImageSetting CreateInstance(string imagePath, LoadingType loadingType = LoadingType.AssetBundle)
        {
            LoginPopupImageSetting imageSetting = ScriptableObject.CreateInstance<LoginPopupImageSetting>();
            imageSetting.imagePath = imagePath;
            // Loading decides the route in ImageSettingBase.LoadToBase; the default argument keeps
            // the asset-bundle route.
            imageSetting.Loading = loadingType;

            return imageSetting;
        }

        protected override ImageManager.TextureType GetTextureType() {
			return ImageManager.TextureType.LoginPopup;
		}

		protected override string GetAssetBundleName() {
			return LoginPopupImageConfig.GetAssetBundleName(imagePath);
		}

		protected override string GetAssetName() {
			return LoginPopupImageConfig.GetAssetName(imagePath);
		}

        protected override string GetUri()
        {
            return LoginPopupImageConfig.GetUri(imagePath);
        }
    }
}
