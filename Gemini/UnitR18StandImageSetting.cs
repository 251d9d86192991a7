/*
 * Locates R18 stand images for a unit and variation through UnitImageR18Config and gives them to
 * ImageManager to load lazily into a UI Image. LazyLoad builds the bundle name, asset name and
 * texture type from this instance each time it runs and forwards them with the image and callback
 * to ImageManager.Instance.LazyLoadSprite. LazyLoadTest sends the same texture type but takes the
 * bundle and asset names from the config's test getters, which need no unit data.
 */
using System;
using GeServerAgent.Utility;
using UnityEngine;
using Gemini.Config;
using Gemini.Resource;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Gemini {
	/// <summary>
	/// R18用キャラクター立ち絵表示に使用する画像取得設定クラス
	/// </summary>
	public class UnitR18StandImageSetting : ImageSettingBase {
		
		[SerializeField]
		private long unitId;
		[SerializeField]
		private int variationNo;

		private UnitR18StandImageSetting() { }

		/// <summary>
		/// 設定情報を生成します。
		/// </summary>
		/// <param name="unitId">キャラクターID</param>
		/// <param name="variationNo">バリエーションNo.</param>
		/// <returns>設定情報</returns>
		public static UnitR18StandImageSetting CreateInstance(long unitId, int variationNo = 0) {
			// When variationNo is left out, it defaults to 0, so a call with only a unit ID picks
			// that unit's first variation.
			var setting = ScriptableObject.CreateInstance<UnitR18StandImageSetting>();
			setting.unitId = unitId;
			setting.variationNo = variationNo;
			return setting;
		}

		protected override string GetAssetBundleName() {
			return UnitImageR18Config.GetStandAssetBundleName(unitId, variationNo);
		}

		protected override string GetAssetName() {
			return UnitImageR18Config.GetStandAssetName(unitId, variationNo);
		}

		protected override ImageManager.TextureType GetTextureType() {
			return ImageManager.TextureType.UnitR18Stand;
		}

		/// <summary>
		/// アクセスロード
		/// </summary>
		/// <param name="image"></param>
		/// <param name="enableCache"></param>
		/// <param name="callback"></param>
		/// <seealso cref="LazyLoadTo" />
		public void LazyLoadTest(Image image, bool enableCache, Action<Image> callback) {
			try {
				var textureType = GetTextureType();
				var assetBundleName = UnitImageR18Config.GetTestStandAssetBundleName();
				var assetName = UnitImageR18Config.GetTestStandAssetName();
				ImageManager.Instance.LazyLoadSprite(image, assetBundleName, assetName, textureType, callback);
			}
			catch (Exception e) {
				// The exception is written to GeLogger first and then rethrown with throw;, so the
				// original stack trace reaches the caller.
				GeLogger.Error(e);
				throw;
			}
		}

		/// <summary>
		/// 遅延アクセスロード（キャッシュする）
		/// </summary>
		/// <param name="image">読み込む画像の格納先オブジェクト</param>
		/// <param name="enableCache">キャッシュを使用するか</param>
		/// <seealso cref="LoadTo" />
		public void LazyLoad(Image image, bool enableCache, Action<Image> callback) {
			try {
				var textureType = GetTextureType();
				var assetBundleName = GetAssetBundleName();
				var assetName = GetAssetName();
				ImageManager.Instance.LazyLoadSprite(image, assetBundleName, assetName, textureType, callback);
			}
			catch (Exception e) {
				GeLogger.Error(e);
				throw;
			}
		}
	}
}
