/*
 * Three stateless static lookups keyed by PlayerDataFilterType: GetName gives a filter's on-screen
 * label, IsAvailable decides whether a filter applies to a given PlayerDataType, and GetAbilityId
 * maps the race and job filters to numeric ids. Nothing is cached or shared, so the calls can be
 * made in any order. The three switches are independent, so a filter value has to be added to each
 * one where it should appear. A missing case falls back to "???" in GetName, to false or true in
 * IsAvailable depending on the data type, and to 0 in GetAbilityId.
 */
namespace Gemini {

using System.Linq;
using System;
using UniRx;
using UnityEngine;
using Gemini.Config;

public class PlayerDataFilter {
	/// <summary>
	/// Matches the filter against hard-coded Japanese labels, one literal per case, so changing a
	/// label means editing only this switch, except for the exploring filters, which take their
	/// text from elsewhere.
	/// </summary>
	public static string GetName (PlayerDataFilterType filterType) {
		switch (filterType) {
		case PlayerDataFilterType.Fire: return "火属性";
		case PlayerDataFilterType.Wind: return "風属性";
		case PlayerDataFilterType.Earth: return "土属性";
		case PlayerDataFilterType.Water: return "水属性";
		case PlayerDataFilterType.Light: return "光属性";
		case PlayerDataFilterType.Dark: return "闇属性";
		case PlayerDataFilterType.Neckless: return "ネックレス";
		case PlayerDataFilterType.Earrings: return "耳飾り";
		case PlayerDataFilterType.Bracelet: return "腕輪";
		case PlayerDataFilterType.FingerRing: return "指輪";
		case PlayerDataFilterType.HairOrnament: return "髪飾り";
		case PlayerDataFilterType.Weapon: return "武器";
		// Rarity filters use the rarity letters themselves as the label, so SSR gives "SSR".
		case PlayerDataFilterType.UR: return "UR";
		case PlayerDataFilterType.SSR: return "SSR";
		case PlayerDataFilterType.SR: return "SR";
		case PlayerDataFilterType.R: return "R";
		case PlayerDataFilterType.MaxFriendship: return "親愛度100％以上";
		case PlayerDataFilterType.NotMaxFriendship: return "親愛度100％未満";
		case PlayerDataFilterType.FriendshipPoint150: return "親愛度150%";
		case PlayerDataFilterType.FriendshipPoint100: return "親愛度100%";
		case PlayerDataFilterType.FriendshipLimit150: return "親愛度上限150%";
		case PlayerDataFilterType.HasAccessory: return "装飾品装備中";
		case PlayerDataFilterType.HasNotAccessory: return "装飾品装備なし";
		case PlayerDataFilterType.Organized: return "ガーディアン編成中";
		case PlayerDataFilterType.NotOrganized: return "ガーディアン編成なし";
		case PlayerDataFilterType.Enhanced: return "強化あり";
		case PlayerDataFilterType.NotEnhanced: return "強化なし";
		case PlayerDataFilterType.Equiped: return "ユニット装備中";
		case PlayerDataFilterType.NotEquiped: return "ユニット装備なし";
		case PlayerDataFilterType.Locked: return "ロックあり";
		case PlayerDataFilterType.NotLocked: return "ロックなし";

		// The Event and stat-up filters named here appear in none of the lists in IsAvailable, so
		// only data types without a case there accept them.
		case PlayerDataFilterType.Event: return "イベント関連";
		case PlayerDataFilterType.HitPointUp: return "HPアップ";
		case PlayerDataFilterType.AttackUp: return "攻撃力アップ";
		case PlayerDataFilterType.DefenseUp: return "防御力アップ";
		case PlayerDataFilterType.ActivityUp: return "移動力アップ";
		case PlayerDataFilterType.EnoughRecipe: return "素材が足りているもの";
		case PlayerDataFilterType.NotEnoughRecipe: return "素材が足りていないもの";
		case PlayerDataFilterType.HasRecipe: return "レシピが解放されているもの";
		case PlayerDataFilterType.HasNotRecipe: return "レシピが解放されていないもの";
		case PlayerDataFilterType.PresentBook: return "本";
		case PlayerDataFilterType.PresentFlower: return "花束";
		case PlayerDataFilterType.PresentPerfume: return "香水";
		case PlayerDataFilterType.PresentDoll: return "人形";
		case PlayerDataFilterType.PresentBig: return "効果：大";
		case PlayerDataFilterType.PresentSmall: return "効果：小";

		// The exploring filters read their labels from PlayerDataAbilityConfig instead of
		// literals, so the text shown follows whatever that class defines.
		case PlayerDataFilterType.ExploringTreasureBox: return PlayerDataAbilityConfig.ExploringTreasureBox;
		case PlayerDataFilterType.ExploringTreasureMine: return PlayerDataAbilityConfig.ExploringTreasureMine;
		case PlayerDataFilterType.ExploringTreasureTake: return PlayerDataAbilityConfig.ExploringTreasureTake;
		case PlayerDataFilterType.ExploringTreasureFruit: return PlayerDataAbilityConfig.ExploringTreasureFruit;
		case PlayerDataFilterType.ExploringTreasureExtract: return PlayerDataAbilityConfig.ExploringTreasureExtract;
		case PlayerDataFilterType.ExploringFly: return PlayerDataAbilityConfig.ExploringFly;
		case PlayerDataFilterType.ExploringDamage: return PlayerDataAbilityConfig.ExploringDamage;
		
		case PlayerDataFilterType.HasUnit: return "所持済み";
		case PlayerDataFilterType.NotHasUnit: return "未所持";
		case PlayerDataFilterType.ExpeditionBonus: return "デイリーボーナスあり";
		
		case PlayerDataFilterType.JoiningParty: return "バトル編成中";
		case PlayerDataFilterType.NotJoiningParty: return "バトル未編成";
		
		// Race and job labels pair with GetAbilityId, which maps these same eleven filters to ids.
		case PlayerDataFilterType.AbilityHuman: return "種族:ヒューマン";
		case PlayerDataFilterType.AbilityBeast: return "種族:獣人";
		case PlayerDataFilterType.AbilityElf: return "種族:エルフ";
		case PlayerDataFilterType.AbilityDwarf: return "種族:ドワーフ";
		
		case PlayerDataFilterType.AbilityWizard: return "職業:魔導師";
		case PlayerDataFilterType.AbilityAdventurer: return "職業:冒険者";
		case PlayerDataFilterType.AbilityCleric: return "職業:聖職者";
		case PlayerDataFilterType.AbilityKnight: return "職業:騎士";
		case PlayerDataFilterType.AbilityTempleKnight: return "職業:聖堂騎士";
		case PlayerDataFilterType.AbilityMercenary: return "職業:傭兵";
		case PlayerDataFilterType.AbilityMaid: return "職業:メイド";

		// The year and half-year labels belong to the filters that IsAvailable allows only for
		// OfficeScenario.
		case PlayerDataFilterType.Event2018: return "2018年";
		case PlayerDataFilterType.Event2019: return "2019年";
		case PlayerDataFilterType.Event2019InFirstHalf: return "2019年-①";
		case PlayerDataFilterType.Event2019InLatterHalf: return "2019年-②";
		case PlayerDataFilterType.Event2020: return "2020年";
		case PlayerDataFilterType.Event2020InFirstHalf: return "2020年-①";
		case PlayerDataFilterType.Event2020InLatterHalf: return "2020年-②";
		case PlayerDataFilterType.Event2021: return "2021年";
		case PlayerDataFilterType.Event2021InFirstHalf: return "2021年-①";
		case PlayerDataFilterType.Event2021InLatterHalf: return "2021年-②";
		case PlayerDataFilterType.Event2022: return "2022年";
		}
		
		// Reached by any filter without a case, including an integer cast to the enum, so callers
		// get a placeholder label rather than null.
		return "???";
	}
	
	/// <summary>
	/// Builds the allowed filter array for the data type and tests membership with LINQ Contains;
	/// the array is rebuilt on every call, and its order has no effect. Example: (Unit, Locked) is
	/// true, (Unit, Organized) is false, and (Guardian, Organized) is true.
	/// </summary>
	public static bool IsAvailable (PlayerDataType dataType, PlayerDataFilterType filterType) {
		switch (dataType) {
		// Owned units allow element, rarity, friendship, accessory, lock, exploring and
		// expedition-bonus filters. Organized, enhanced and equipped filters are rejected.
		case PlayerDataType.Unit: return new PlayerDataFilterType[] {
			PlayerDataFilterType.Fire,
			PlayerDataFilterType.Wind,
			PlayerDataFilterType.Earth,
			PlayerDataFilterType.Water,
			PlayerDataFilterType.Light,
			PlayerDataFilterType.Dark,
			PlayerDataFilterType.UR,
			PlayerDataFilterType.SSR,
			PlayerDataFilterType.SR,
			PlayerDataFilterType.R,
			PlayerDataFilterType.MaxFriendship,
			PlayerDataFilterType.NotMaxFriendship,
			PlayerDataFilterType.FriendshipPoint150,
			PlayerDataFilterType.FriendshipPoint100,
			PlayerDataFilterType.FriendshipLimit150,
			PlayerDataFilterType.HasAccessory,
			PlayerDataFilterType.HasNotAccessory,
			PlayerDataFilterType.Locked,
			PlayerDataFilterType.NotLocked,
			PlayerDataFilterType.ExploringTreasureBox,
			PlayerDataFilterType.ExploringTreasureMine,
			PlayerDataFilterType.ExploringTreasureTake,
			PlayerDataFilterType.ExploringTreasureFruit,
			PlayerDataFilterType.ExploringTreasureExtract,
			PlayerDataFilterType.ExploringFly,
			PlayerDataFilterType.ExploringDamage,
			PlayerDataFilterType.ExpeditionBonus
		}.Contains(filterType);
		// Guardians add organized and enhanced state to element, rarity and lock, with no
		// friendship or accessory filters.
		case PlayerDataType.Guardian: return new PlayerDataFilterType[] {
			PlayerDataFilterType.Fire,
			PlayerDataFilterType.Wind,
			PlayerDataFilterType.Earth,
			PlayerDataFilterType.Water,
			PlayerDataFilterType.Light,
			PlayerDataFilterType.Dark,
			PlayerDataFilterType.UR,
			PlayerDataFilterType.SSR,
			PlayerDataFilterType.SR,
			PlayerDataFilterType.R,
			PlayerDataFilterType.Organized,
			PlayerDataFilterType.NotOrganized,
			PlayerDataFilterType.Enhanced,
			PlayerDataFilterType.NotEnhanced,
			PlayerDataFilterType.Locked,
			PlayerDataFilterType.NotLocked
		}.Contains(filterType);
		// Accessories filter by slot type instead of element, plus rarity, equipped, enhanced and
		// lock. The Weapon slot filter is not in this list.
		case PlayerDataType.Accessory: return new PlayerDataFilterType[] {
			PlayerDataFilterType.Neckless,
			PlayerDataFilterType.Earrings,
			PlayerDataFilterType.Bracelet,
			PlayerDataFilterType.FingerRing,
			PlayerDataFilterType.HairOrnament,
			PlayerDataFilterType.UR,
			PlayerDataFilterType.SSR,
			PlayerDataFilterType.SR,
			PlayerDataFilterType.R,
			PlayerDataFilterType.Equiped,
			PlayerDataFilterType.NotEquiped,
			PlayerDataFilterType.Enhanced,
			PlayerDataFilterType.NotEnhanced,
			PlayerDataFilterType.Locked,
			PlayerDataFilterType.NotLocked
		}.Contains(filterType);
		// Meal recipes accept only the four recipe-state filters, so any rarity or element filter
		// returns false.
		case PlayerDataType.MealRecipe: return new PlayerDataFilterType[] {
			PlayerDataFilterType.EnoughRecipe,
			PlayerDataFilterType.NotEnoughRecipe,
			PlayerDataFilterType.HasRecipe,
			PlayerDataFilterType.HasNotRecipe
		}.Contains(filterType);
		// Creation recipes combine the five accessory slots with Weapon and the recipe-state
		// filters. This is the only listed data type that accepts the Weapon filter.
		case PlayerDataType.CreationRecipe: return new PlayerDataFilterType[] {
			PlayerDataFilterType.Neckless,
			PlayerDataFilterType.Earrings,
			PlayerDataFilterType.Bracelet,
			PlayerDataFilterType.FingerRing,
			PlayerDataFilterType.HairOrnament,
			PlayerDataFilterType.Weapon,
			PlayerDataFilterType.EnoughRecipe,
			PlayerDataFilterType.NotEnoughRecipe,
			PlayerDataFilterType.HasRecipe,
			PlayerDataFilterType.HasNotRecipe
		}.Contains(filterType);
		// Dear presents accept only the present-kind and effect-size filters.
		case PlayerDataType.DearPresent: return new PlayerDataFilterType[] {
			PlayerDataFilterType.PresentBook,
			PlayerDataFilterType.PresentFlower,
			PlayerDataFilterType.PresentPerfume,
			PlayerDataFilterType.PresentDoll,
			PlayerDataFilterType.PresentBig,
			PlayerDataFilterType.PresentSmall
		}.Contains(filterType);
		// The unit album keeps rarity and the two max-friendship filters but none of the finer
		// friendship levels.
		case PlayerDataType.UnitAlbum: return new PlayerDataFilterType[] {
			PlayerDataFilterType.UR,
			PlayerDataFilterType.SSR,
			PlayerDataFilterType.SR,
			PlayerDataFilterType.R,
			PlayerDataFilterType.MaxFriendship,
			PlayerDataFilterType.NotMaxFriendship
		}.Contains(filterType);
		// The guardian album and the Friend case below accept rarity filters alone.
		case PlayerDataType.GuardianAlbum: return new PlayerDataFilterType[] {
			PlayerDataFilterType.UR,
			PlayerDataFilterType.SSR,
			PlayerDataFilterType.SR,
			PlayerDataFilterType.R
		}.Contains(filterType);
		case PlayerDataType.Friend: return new PlayerDataFilterType[] {
			PlayerDataFilterType.UR,
			PlayerDataFilterType.SSR,
			PlayerDataFilterType.SR,
			PlayerDataFilterType.R
		}.Contains(filterType);
		// The vote cases accept element plus rarity for units and guardians, and slot plus rarity
		// for accessories. None of them accept a state filter.
		case PlayerDataType.VoteUnit: return new PlayerDataFilterType[] {
			PlayerDataFilterType.Fire,
			PlayerDataFilterType.Wind,
			PlayerDataFilterType.Earth,
			PlayerDataFilterType.Water,
			PlayerDataFilterType.Light,
			PlayerDataFilterType.Dark,
			PlayerDataFilterType.UR,
			PlayerDataFilterType.SSR,
			PlayerDataFilterType.SR,
			PlayerDataFilterType.R
		}.Contains(filterType);
		case PlayerDataType.VoteGuardian: return new PlayerDataFilterType[] {
			PlayerDataFilterType.Fire,
			PlayerDataFilterType.Wind,
			PlayerDataFilterType.Earth,
			PlayerDataFilterType.Water,
			PlayerDataFilterType.Light,
			PlayerDataFilterType.Dark,
			PlayerDataFilterType.UR,
			PlayerDataFilterType.SSR,
			PlayerDataFilterType.SR,
			PlayerDataFilterType.R
		}.Contains(filterType);
		case PlayerDataType.VoteAccessory: return new PlayerDataFilterType[] {
			PlayerDataFilterType.Neckless,
			PlayerDataFilterType.Earrings,
			PlayerDataFilterType.Bracelet,
			PlayerDataFilterType.FingerRing,
			PlayerDataFilterType.HairOrnament,
			PlayerDataFilterType.UR,
			PlayerDataFilterType.SSR,
			PlayerDataFilterType.SR,
			PlayerDataFilterType.R
		}.Contains(filterType);
		// Pickup choice adds the owned and not-owned filters to element, rarity and the exploring
		// filters, with no friendship, lock or accessory filters.
		case PlayerDataType.ChoosePickup: return new PlayerDataFilterType[] {
			PlayerDataFilterType.NotHasUnit,
			PlayerDataFilterType.HasUnit,
			PlayerDataFilterType.Fire,
			PlayerDataFilterType.Wind,
			PlayerDataFilterType.Earth,
			PlayerDataFilterType.Water,
			PlayerDataFilterType.Light,
			PlayerDataFilterType.Dark,
			PlayerDataFilterType.UR,
			PlayerDataFilterType.SSR,
			PlayerDataFilterType.SR,
			PlayerDataFilterType.R,
			PlayerDataFilterType.ExploringTreasureBox,
			PlayerDataFilterType.ExploringTreasureMine,
			PlayerDataFilterType.ExploringTreasureTake,
			PlayerDataFilterType.ExploringTreasureFruit,
			PlayerDataFilterType.ExploringTreasureExtract,
			PlayerDataFilterType.ExploringFly,
			PlayerDataFilterType.ExploringDamage
		}.Contains(filterType);
		// Expedition units keep the unit list's element, rarity, friendship, accessory and bonus
		// filters but drop lock and exploring. They add party membership and the race and job
		// filters, and this is the only listed type that accepts the Ability filters.
		case PlayerDataType.ExpeditionUnit: return new PlayerDataFilterType[] {
			PlayerDataFilterType.Fire,
			PlayerDataFilterType.Wind,
			PlayerDataFilterType.Earth,
			PlayerDataFilterType.Water,
			PlayerDataFilterType.Light,
			PlayerDataFilterType.Dark,
			PlayerDataFilterType.UR,
			PlayerDataFilterType.SSR,
			PlayerDataFilterType.SR,
			PlayerDataFilterType.R,
			PlayerDataFilterType.MaxFriendship,
			PlayerDataFilterType.NotMaxFriendship,
			PlayerDataFilterType.FriendshipPoint150,
			PlayerDataFilterType.FriendshipPoint100,
			PlayerDataFilterType.FriendshipLimit150,
			PlayerDataFilterType.HasAccessory,
			PlayerDataFilterType.HasNotAccessory,
			PlayerDataFilterType.ExpeditionBonus,
			PlayerDataFilterType.JoiningParty,
			PlayerDataFilterType.NotJoiningParty,
			PlayerDataFilterType.AbilityHuman,
			PlayerDataFilterType.AbilityBeast,
			PlayerDataFilterType.AbilityElf,
			PlayerDataFilterType.AbilityDwarf,
			PlayerDataFilterType.AbilityWizard,
			PlayerDataFilterType.AbilityAdventurer,
			PlayerDataFilterType.AbilityCleric,
			PlayerDataFilterType.AbilityKnight,
			PlayerDataFilterType.AbilityTempleKnight,
			PlayerDataFilterType.AbilityMercenary,
			PlayerDataFilterType.AbilityMaid
		}.Contains(filterType);
		// Weapons accept the accessory list minus the slot filters: rarity, equipped, enhanced and
		// lock.
		case PlayerDataType.Weapon: return new PlayerDataFilterType[] {
			PlayerDataFilterType.UR,
			PlayerDataFilterType.SSR,
			PlayerDataFilterType.SR,
			PlayerDataFilterType.R,
			PlayerDataFilterType.Equiped,
			PlayerDataFilterType.NotEquiped,
			PlayerDataFilterType.Enhanced,
			PlayerDataFilterType.NotEnhanced,
			PlayerDataFilterType.Locked,
			PlayerDataFilterType.NotLocked
		}.Contains(filterType);
		// Office scenarios accept only the year and half-year event filters.
		case PlayerDataType.OfficeScenario: return new PlayerDataFilterType[] {
			PlayerDataFilterType.Event2018,
			PlayerDataFilterType.Event2019,
			PlayerDataFilterType.Event2019InFirstHalf,
			PlayerDataFilterType.Event2019InLatterHalf,
			PlayerDataFilterType.Event2020,
			PlayerDataFilterType.Event2020InFirstHalf,
			PlayerDataFilterType.Event2020InLatterHalf,
			PlayerDataFilterType.Event2021,
			PlayerDataFilterType.Event2021InFirstHalf,
			PlayerDataFilterType.Event2021InLatterHalf,
			PlayerDataFilterType.Event2022
		}.Contains(filterType);
		}
		
		// Any data type without a case here accepts every filter, including filters that no list
		// above names.
		return true;
	}
	
	/// <summary>
	/// Each id is written out per case and not derived from the enum's order, so reordering the
	/// enum leaves it unchanged. The ids are not contiguous: 1 to 4 for races, and 6 to 10 plus 34
	/// and 36 for jobs.
	/// </summary>
	public static long GetAbilityId (PlayerDataFilterType filterType) {
		switch (filterType) {
		case PlayerDataFilterType.AbilityHuman: return 1;
		case PlayerDataFilterType.AbilityBeast: return 2;
		case PlayerDataFilterType.AbilityElf: return 3;
		case PlayerDataFilterType.AbilityDwarf: return 4;
		
		case PlayerDataFilterType.AbilityWizard: return 6;
		case PlayerDataFilterType.AbilityAdventurer: return 7;
		case PlayerDataFilterType.AbilityCleric: return 8;
		case PlayerDataFilterType.AbilityKnight: return 9;
		case PlayerDataFilterType.AbilityTempleKnight: return 36;
		case PlayerDataFilterType.AbilityMercenary: return 10;
		case PlayerDataFilterType.AbilityMaid: return 34;
		}

		// Every filter outside the eleven race and job cases gets 0.
		return 0;
	}
}
}
