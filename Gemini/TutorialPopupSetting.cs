/*
 * Describes one tutorial popup image by its path. The ImageSettingBase overrides pass that path to
 * TutorialPopupConfig to get the asset bundle and asset names, and tag the image with the
 * TutorialPopup texture type.
 */
using Gemini.Config;
using Gemini.Resource;
using UnityEngine;

namespace Gemini {

	public class TutorialPopupSetting : ImageSettingBase {

		[SerializeField]
		private string imagePath = "";

		/// <summary>
		/// Builds the setting through ScriptableObject.CreateInstance and stores the path on it.
		/// </summary>
		public static TutorialPopupSetting CreateInstance(string imagePath) {
			var setting = ScriptableObject.CreateInstance<TutorialPopupSetting>();
			setting.imagePath = imagePath;
			return setting;
		}

		protected override string GetAssetBundleName() {
			return TutorialPopupConfig.GetAssetBundleName(imagePath);
		}

		protected override string GetAssetName() {
			return TutorialPopupConfig.GetAssetName(imagePath);
		}

		protected override ImageManager.TextureType GetTextureType() {
			return ImageManager.TextureType.TutorialPopup;
		}
	}
}
