/*
 * Describes the face image shown for a character in ADV scenes by unit ID and variation number.
 * Both values go through UnitAdvFaceImageConfig to produce the bundle and asset names that the
 * ImageSettingBase overrides return, tagged with the UnitAdvFace texture type.
 */
using Gemini.Config;
using Gemini.Resource;
using UnityEngine;

namespace Gemini {
	/// <summary>
	/// ADVでキャラクター表情表示に使用する画像取得設定クラス
	/// </summary>
	public class UnitAdvFaceImageSetting : ImageSettingBase {

		/// <summary>
		/// These private fields lack SerializeField, so Unity does not serialize them; they hold
		/// values only when set through CreateInstance.
		/// </summary>
		private long _unitId;
		private int _variationNo;

		/// <summary>
		/// 設定情報を生成します。
		/// </summary>
		/// <param name="unitId">キャラクターID</param>
		/// <param name="variationNo">バリエーションNo.</param>
		/// <returns>設定情報</returns>
		public static UnitAdvFaceImageSetting CreateInstance(long unitId, int variationNo) {
			var setting = ScriptableObject.CreateInstance<UnitAdvFaceImageSetting>();
			setting._unitId = unitId;
			setting._variationNo = variationNo;
			return setting;
		}

		protected override string GetAssetBundleName() {
			return UnitAdvFaceImageConfig.GetAssetBundleName(_unitId, _variationNo);
		}

		protected override string GetAssetName() {
			return UnitAdvFaceImageConfig.GetAssetName(_unitId, _variationNo);
		}

		protected override ImageManager.TextureType GetTextureType() {
			return ImageManager.TextureType.UnitAdvFace;
		}
	}
}
