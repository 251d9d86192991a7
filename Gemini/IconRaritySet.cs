/*
 * Maps a rarity to its icon frame or background sprite in the shared icon atlas. Both methods use
 * the same four tiers and differ only in the name suffix.
 */
using GeServerAgent.Model.Entity.Define;
using Gemini.Config;
using Gemini.Resource.Cache;
using UnityEngine;

namespace Gemini
{
	/// <summary>
	/// アイコン(背景 + 枠)のレアリティ差分クラス
	/// </summary>
	public static class IconRaritySet {

		/// <summary>
		/// レアリティ別に枠のスプライト画像を取得する
		/// </summary>
		public static Sprite GetFrame(Rarity rarity)
		{
			string name;
			
			// C shares the bronze frame with BRONZE.
			switch (rarity) {
				// ブロンズ
				case Rarity.C:
				case Rarity.BRONZE: {
					name = "bronze_frame";
					break;
				}

				// シルバー
				case Rarity.SILVER: {
					name = "silver_frame";
					break;
				}

				// ゴールド
				case Rarity.GOLD: {
					name = "gold_frame";
					break;
				}

				// レインボー
				case Rarity.RAINBOW: {
					name = "rainbow_frame";
					break;
				}

				// Any other rarity returns null without touching the atlas.
				default: {
					return null;
				}
			}

			// The sprite is fetched by name from the icon atlas held by SpriteAtlasCache.
			return SpriteAtlasCache.Instance.IconAtlas.GetSprite(name);
		}

		/// <summary>
		/// レアリティ別に背景のスプライト画像を取得する
		/// </summary>
		public static Sprite GetBack(Rarity rarity)
		{
			string name;
			
			// Uses the same tiers as GetFrame, with "_bg" names instead of "_frame".
			switch (rarity) {
				// ブロンズ
				case Rarity.C:
				case Rarity.BRONZE: {
					name = "bronze_bg";
					break;
				}

				// シルバー
				case Rarity.SILVER: {
					name = "silver_bg";
					break;
				}

				// ゴールド
				case Rarity.GOLD: {
					name = "gold_bg";
					break;
				}

				// レインボー
				case Rarity.RAINBOW: {
					name = "rainbow_bg";
					break;
				}

				default: {
					// Unmapped rarities return null here too, so callers such as
					// GuardianIcon.Refresh assign a null sprite.
					return null;
				}
			}

			return SpriteAtlasCache.Instance.IconAtlas.GetSprite(name);
		}
	}
}
