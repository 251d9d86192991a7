/*
 * Describes a character face image by unit ID and variation number. Bundle and asset names come
 * from UnitImageConfig. However, LoadToBase and LazyLoadToBase here take the sprite straight from
 * a SpriteAtlasCache atlas through GetCachedSprite, so the result is null whenever that atlas is
 * null. CreateAssetMenu also lets the setting be made as an editor asset with the serialized
 * fields filled in by hand.
 */
using System;
using System.Threading.Tasks;
using Gemini.Config;
using Gemini.Resource;
using Gemini.Resource.Cache;
using GeServerAgent.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini {
	/// <summary>
	/// キャラクター表情表示に使用する画像取得設定クラス
	/// </summary>
	[CreateAssetMenu(menuName = "Gemini/Unit Face Image")]
	public class UnitFaceImageSetting : ImageSettingBase {

		[SerializeField]
		public long unitId;
		[SerializeField]
		public int variationNo;

		private UnitFaceImageSetting() { }

		/// <summary>
		/// 設定情報を生成します。
		/// </summary>
		/// <param name="unitId">キャラクターID</param>
		/// <param name="variationNo">バリエーションNo.</param>
		/// <returns>設定情報</returns>
		public static UnitFaceImageSetting CreateInstance(long unitId, int variationNo) {
			var setting = ScriptableObject.CreateInstance<UnitFaceImageSetting>();
			setting.unitId = unitId;
			setting.variationNo = variationNo;
			return setting;
		}

		protected override ImageManager.TextureType GetTextureType() {
			return ImageManager.TextureType.UnitFace;
		}

		protected override string GetAssetBundleName() {
			return UnitImageConfig.GetFaceAssetBundleName(unitId, variationNo);
		}

		protected override string GetAssetName() {
			return UnitImageConfig.GetFaceAssetName(unitId, variationNo);
		}

		//世界最速にキャッシュから読み込もうとするテストバージョン
		public override Sprite GetCachedSprite() {
			// Variation 0 reads UnitIconAtlas00 and any other variation reads UnitIconAtlas01. The
			// name pads the variation to two digits: unit 1001 with variation 1 gives
			// "1001_01_face".
			var atlas = variationNo == 0 ? SpriteAtlasCache.Instance.UnitIconAtlas00 : SpriteAtlasCache.Instance.UnitIconAtlas01;
			string spriteName = string.Format("{0}_{1:00}_face", unitId, variationNo);

			if (atlas == null) return null;
			return atlas.GetSprite(spriteName);
        }

		/// <summary>
		/// アクセスロード
		/// </summary>
		/// <param name="enableCache">キャッシュを使用するか</param>
		/// <returns>画像</returns>
		/// <seealso cref="LazyLoadTo" />
		protected override Task<Sprite> LoadToBase(bool enableCache) {
			// Returns an already finished task. enableCache has no effect and nothing is
			// downloaded.
			return Task.FromResult(GetCachedSprite());
		}

		/// <summary>
		/// 遅延アクセスロード（キャッシュする）
		/// </summary>
		/// <param name="image">読み込む画像の格納先オブジェクト</param>
		/// <param name="enableCache">キャッシュを使用するか</param>
		/// <seealso cref="LoadTo" />
		protected override void LazyLoadToBase(Image image, bool enableCache, Action<Image> callback = null) {
			try {
				if(null != image) {
					image.sprite = GetCachedSprite();
				}
				// The callback runs even when image is null, and it receives that null image.
				callback?.Invoke(image);
			}
			catch (Exception e) {
				GeLogger.Error(e);
				throw;
			}
		}
	}
}
