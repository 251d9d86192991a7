/*
 * Groups the sprite names for character and item icons by purpose: general frames and buttons,
 * rarity frames and backgrounds in several styles, rarity badges, battle result frames, element
 * badges, medal icons and unit labels. Each nested class is a set of constants. Only Elemental
 * adds logic, turning a BattleAttribute into its badge name. The rarity sets do not all cover the
 * same tiers, so code that picks a constant by rarity must check which tiers exist in the set it
 * uses.
 */
namespace Gemini {

	public class IconSpriteName {

		public class General {
			/// <summary>
			/// AllFrame and WideFrame hold the same string, so both draw the same sprite.
			/// </summary>
			public const string AllFrame = "areamap_select_areamapselect_areamapselect";
			public const string WideFrame = "areamap_select_areamapselect_areamapselect";
			public const string ProtectionIcon = "protectionaicon_protectionaicon";
			public const string UnequippedIcon = "unequipped";
			public const string RemoveButton = "remove_button";
			/// <summary>
			/// A short fragment, not a full sprite name like the others in this class.
			/// </summary>
			public const string AddPlus = "_p";
		}
		/// <summary>
		/// キャラクターのレアリティ（レアリティ外枠）スプライト名
		/// </summary>
		public class RarityFrame {
			public const string C = "common_iconcharacter_Button_frame_nframe";
			public const string R = "common_iconcharacter_Button_frame_rframe";
			public const string SR = "common_iconcharacter_Button_frame_srframe";
			public const string SSR = "common_iconcharacter_Button_frame_ssrframe";
			public const string UR = "common_iconcharacter_Button_frame_urframe";
		}

		/// <summary>
		/// 編成キャラのレアリティ（レアリティ外枠）スプライト名
		/// </summary>
		public class AccessoryUnitRarityFrame {
			/// <summary>
			/// C and R share the R frame sprite, so common and rare units get the same outer frame
			/// in this style.
			/// </summary>
			public const string C = "accessory_unit_Rframe";
			public const string R = "accessory_unit_Rframe";
			public const string SR = "accessory_unit_SRframe";
			public const string SSR = "accessory_unit_SSRframe";
			public const string UR = "accessory_unit_URframe";
		}

		public class IconRarityFrame {
			/// <summary>
			/// C and R both map to bronze here, and IconRarityBackground below pairs them the same
			/// way.
			/// </summary>
			public const string C = "bronze_frame";
			public const string R = "bronze_frame";
			public const string SR = "silver_frame";
			public const string SSR = "gold_frame";
			public const string UR = "rainbow_frame";
		}

		/// <summary>
		/// There is no C entry: this set and UnitBattleFrame start at R, so a common rarity has no
		/// constant here.
		/// </summary>
		public class RarityIcon {
			public const string R = "rarity_r";
			public const string SR = "rarity_sr";
			public const string SSR = "rarity_ssr";
			public const string UR = "rarity_ur";
		}

		/// <summary>
		/// 戦闘結果キャラのレアリティ（レアリティ外枠）スプライト名
		/// </summary>
		public class UnitBattleFrame {
			public const string R = "common_iconcharacter_Button_battle_rframe";
			public const string SR = "common_iconcharacter_Button_battle_srframe";
			public const string SSR = "common_iconcharacter_Button_battle_ssrframe";
			public const string UR = "common_iconcharacter_Button_battle_urframe";
		}
		/// <summary>
		/// キャラクターのレアリティ（レアリティ内背景）スプライト名
		/// </summary>
		public class Background {
			public const string C = "common_iconcharacter_Button_background_nbg";
			public const string R = "common_iconcharacter_Button_background_rbg";
			public const string SR = "common_iconcharacter_Button_background_srbg";
			public const string SSR = "common_iconcharacter_Button_background_ssrbg";
			public const string UR = "common_iconcharacter_Button_background_urbg";
		}

		/// <summary>
		/// 一覧画面で使用されるアイコンの背景
		/// </summary>
		public class IconRarityBackground {
			public const string C = "bronze_bg";
			public const string R = "bronze_bg";
			public const string SR = "silver_bg";
			public const string SSR = "gold_bg";
			public const string UR = "rainbow_bg";
		}

		/// <summary>
		/// キャラクターの属性を現すスプライト名
		/// </summary>
		public class Elemental {
			public const string Fire = "common_iconcharacter_Button_type_fire";   // 火
			public const string Wind = "common_iconcharacter_Button_type_wind";   // 風
			/// <summary>
			/// Earth maps to the sprite whose name says stone.
			/// </summary>
			public const string Earth = "common_iconcharacter_Button_type_stone"; // 土
			public const string Water = "common_iconcharacter_Button_type_water"; // 水
			public const string Light = "common_iconcharacter_Button_type_light"; // 光
			public const string Dark = "common_iconcharacter_Button_type_darkness"; // 闇
			public const string None = "common_iconcharacter_Button_type_none"; // 属性なし

			/// <summary>
			/// Maps a battle attribute to its element badge sprite name, with one case for each
			/// listed value. Any other value falls to default and returns the empty string, which
			/// matches none of the constants above.
			/// </summary>
			public static string GetElementalTypeName(GeServerAgent.Model.Entity.Define.BattleAttribute attr) {
				// Starts empty, so an unmatched attribute yields "" rather than null.
				string type = "";
				switch (attr) {
					case GeServerAgent.Model.Entity.Define.BattleAttribute.DARK:
						type = IconSpriteName.Elemental.Dark;
						break;
					case GeServerAgent.Model.Entity.Define.BattleAttribute.EARTH:
						type = IconSpriteName.Elemental.Earth;
						break;
					case GeServerAgent.Model.Entity.Define.BattleAttribute.FIRE:
						type = IconSpriteName.Elemental.Fire;
						break;
					case GeServerAgent.Model.Entity.Define.BattleAttribute.LIGHT:
						type = IconSpriteName.Elemental.Light;
						break;
					case GeServerAgent.Model.Entity.Define.BattleAttribute.WATER:
						type = IconSpriteName.Elemental.Water;
						break;
					case GeServerAgent.Model.Entity.Define.BattleAttribute.WIND:
						type = IconSpriteName.Elemental.Wind;
						break;
					case GeServerAgent.Model.Entity.Define.BattleAttribute.NONE:
						type = IconSpriteName.Elemental.None;
						break;
					default:
						break;
				}
				return type;
			}
		}

		public class GoodMedalIcon {
			public const string Power = "iconPower";
			public const string Technic = "iconTechnic";
			public const string Bless = "iconBless";
		}

		public class Unit {
			/// <summary>
			/// キャラクターのラベルスプライト名
			/// </summary>
			public class Label {
				/// <summary>
				/// Sprite names for marking a unit icon as a group member, supporter only, leader
				/// or new.
				/// </summary>
				public const string Organization = "common_iconcharacter_Organization"; // ときめきキャロット（公式派閥）
				public const string Support = "common_iconcharacter_support";      // サポーター限定
				public const string Leader = "common_iconcharacter_Leader";       // リーダー
				public const string New = "common_iconcharacter_new";          // 新付
			}
		}
	}

}
