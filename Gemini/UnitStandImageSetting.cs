/*
 * Locates a unit's stand image through UnitImageConfig and loads it lazily as a sprite through
 * ImageManager. CreateInstance first checks a static ObjectCache keyed by the unit ID string and
 * returns a stored instance when one is found; otherwise it builds a new one from the arguments.
 * LazyLoad derives the bundle and asset names from unitId and variationNo, then passes them to
 * ImageManager.Instance.LazyLoadSprite along with the UnitStand texture type, the target image and
 * the callback, logging and rethrowing any exception.
 */
using System;
using Gemini.Config;
using Gemini.Resource;
using GeServerAgent.Utility;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Gemini {
	/// <summary>
	/// キャラクター立ち絵表示に使用する画像取得設定クラス
	/// </summary>
	[CreateAssetMenu(menuName = "Gemini/Unit Stand Image")]
	public class UnitStandImageSetting : ImageSettingBase {
		
		[SerializeField]
		public long unitId;
		[SerializeField]
		public int variationNo;

		private UnitStandImageSetting() { }

		/// <summary>
		/// 設定情報を生成します。
		/// </summary>
		/// <param name="unitId">キャラクターID</param>
		/// <param name="variationNo">バリエーションNo.</param>
		/// <returns>設定情報</returns>
		public static UnitStandImageSetting CreateInstance(long unitId, int variationNo = 0) {
			UnitStandImageSetting cacheData;
			// The key is unitId as a decimal string, so unit 1001 looks up "1001". variationNo is
			// not part of the key, so a hit is returned with whatever variation that stored
			// instance already holds.
			if (!_cache.TryGetValue(unitId.ToString(), out cacheData)) {
				var setting = ScriptableObject.CreateInstance<UnitStandImageSetting>();
				setting.unitId = unitId;
				setting.variationNo = variationNo;
				return setting;
			}
			return cacheData;
		}

		protected override ImageManager.TextureType GetTextureType() {
			return ImageManager.TextureType.UnitStand;
		}

		protected override string GetAssetBundleName() {
			return UnitImageConfig.GetStandAssetBundleName(unitId, variationNo);
		}

		protected override string GetAssetName() {
			return UnitImageConfig.GetStandAssetName(unitId, variationNo);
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

		/// <summary>
		/// The constructor argument of 0 is passed as given; nothing in this class writes to the
		/// cache.
		/// </summary>
		private static ObjectCache<string, UnitStandImageSetting> _cache = new ObjectCache<string, UnitStandImageSetting>(0);
	}
}
