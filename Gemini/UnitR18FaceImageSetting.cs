/*
 * Locates R18 face images for a unit and variation through UnitImageR18Config and hands them to
 * ImageManager for lazy sprite loading. LazyLoad reads the two name overrides and the texture type
 * on each call, then passes them, the target image and the callback to
 * ImageManager.Instance.LazyLoadSprite. LazyLoadTest takes the same route, but its bundle and
 * asset names come from fixed test getters on the config, so unitId and variationNo do not shape
 * what it loads.
 */
using System;
using Gemini.Config;
using Gemini.Resource;
using GeServerAgent.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini {
	/// <summary>
	/// R18用キャラクター表情表示に使用する画像取得設定クラス
	/// </summary>
	public class UnitR18FaceImageSetting : ImageSettingBase {

		[SerializeField]
		private long unitId;
		[SerializeField]
		private int variationNo;

		private UnitR18FaceImageSetting() { }

		/// <summary>
		/// 設定情報を生成します。
		/// </summary>
		/// <param name="unitId">キャラクターID</param>
		/// <param name="variationNo">バリエーションNo.</param>
		/// <returns>設定情報</returns>
		public static UnitR18FaceImageSetting CreateInstance(long unitId, int variationNo = 0) {
			// Because variationNo defaults to 0, CreateInstance(unitId) selects variation 0 of
			// that unit.
			var setting = ScriptableObject.CreateInstance<UnitR18FaceImageSetting>();
			setting.unitId = unitId;
			setting.variationNo = variationNo;
			return setting;
		}

		protected override string GetAssetBundleName() {
			return UnitImageR18Config.GetFaceAssetBundleName(unitId, variationNo);
		}

		protected override string GetAssetName() {
			return UnitImageR18Config.GetFaceAssetName(unitId, variationNo);
		}

		protected override ImageManager.TextureType GetTextureType() {
			return ImageManager.TextureType.UnitR18Face;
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
				var assetBundleName = UnitImageR18Config.GetTestFaceAssetBundleName();
				var assetName = UnitImageR18Config.GetTestFaceAssetName();
				ImageManager.Instance.LazyLoadSprite(image, assetBundleName, assetName, textureType, callback);
			}
			catch (Exception e) {
				// Any error from building the names or starting the load is logged and then
				// rethrown unchanged, so the caller still receives the exception.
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
