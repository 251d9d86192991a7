/*
 * Holds the frame and background sprite names for item icons, one of each per rarity from R to UR.
 * Unlike the character icon sets, there is no C entry.
 */
namespace Gemini {

	public class ItemFrameSpriteName {

		/// <summary>
		/// アイテム枠スプライト名
		/// </summary>
		public class RarityFrame {
			public const string R = "item_bronze_frame";
			public const string SR = "item_silver_frame";
			public const string SSR = "item_gold_frame";
			public const string UR = "item_rainbow_frame";
		}

		/// <summary>
		/// アイテム枠背景スプライト名
		/// </summary>
		public class Background {
			public const string R = "item_bronze_bg";
			public const string SR = "item_silver_bg";
			public const string SSR = "item_gold_bg";
			public const string UR = "item_rainbow_bg";
		}
	}

}
