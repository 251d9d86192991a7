/*
 * Maps one image path to an R18 background image: UnitImageR18Config derives both the asset bundle
 * name and the asset name from that path, and the texture type marks the image as an R18
 * background.
 */
using Gemini.Config;
using Gemini.Resource;
using UnityEngine;

namespace Gemini {
	/// <summary>
	/// R18用背景表示に使用する画像取得設定クラス
	/// </summary>
	public class UnitR18BackgroundSetting : ImageSettingBase {

		[SerializeField]
		private string imagePath = "";

		/// <summary>
		/// Private, so code outside the class obtains instances through CreateInstance rather than
		/// with new.
		/// </summary>
		private UnitR18BackgroundSetting() { }

		/// <summary>
		/// 設定情報を生成します。
		/// </summary>
		/// <param name="imagePath">画像パス</param>
		/// <returns>設定情報</returns>
		public static UnitR18BackgroundSetting CreateInstance(string imagePath) {
			var setting = ScriptableObject.CreateInstance<UnitR18BackgroundSetting>();
			setting.imagePath = imagePath;
			return setting;
		}

		protected override string GetAssetBundleName() {
			return UnitImageR18Config.GetBackgroundAssetBundleName(imagePath);
		}

		protected override string GetAssetName() {
			return UnitImageR18Config.GetBackgroundAssetName(imagePath);
		}

		protected override ImageManager.TextureType GetTextureType() {
			return ImageManager.TextureType.UnitR18Background;
		}
	}
}
