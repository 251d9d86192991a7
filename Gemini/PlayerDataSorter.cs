/*
 * Maps player-list sort types to their Japanese display labels and decides which sort types each
 * kind of player data list may offer. GetName is a plain switch that falls back to "???" for any
 * sort type without a label. IsAvailable builds a fixed array for each data type and tests
 * membership with LINQ Contains. Data types without a case accept every sort type. The MealEffect,
 * AccessoryEffect and Friendship sorts appear in no list, so only data types that reach the
 * default branch allow them.
 */
using System.Linq;

namespace Gemini
{
    /// <summary>
    /// プレイヤーデータの並び替え関連クラス
    /// </summary>
    public class PlayerDataSorter
    {
        /// <summary>
        /// ソートするときの名前
        /// </summary>
        public static string GetName(PlayerDataSortType sortType)
        {
            // A sort type without a case falls through to the "???" return below instead of
            // throwing, so a missing label shows on screen as "???".
            switch(sortType)
            {
                // Labels state the order in words. For example, LastLoginDesc reads as newest
                // login first and LastLoginAsc as oldest first.
                case PlayerDataSortType.LastLoginDesc: return "最終ログイン新しい順";
                case PlayerDataSortType.LastLoginAsc: return "最終ログイン古い順";
                case PlayerDataSortType.LevelAsc: return "レベル低い順";
                case PlayerDataSortType.LevelDesc: return "レベル高い順";
                case PlayerDataSortType.PlusValueAsc: return "プラス値低い順";
                case PlayerDataSortType.PlusValueDesc: return "プラス値高い順";
                case PlayerDataSortType.RarityAsc: return "レアリティ低い順";
                case PlayerDataSortType.RarityDesc: return "レアリティ高い順";
                // Asc does not always mean smaller first in wording. DateAsc is oldest obtained
                // first, and ReceiveAsc below is nearest deadline first.
                case PlayerDataSortType.DateAsc: return "入手古い順";
                case PlayerDataSortType.DateDesc: return "入手新しい順";
                case PlayerDataSortType.ReceiveAsc: return "受取期限近い順";
                case PlayerDataSortType.ReceiveDesc: return "受取期限遠い順";
                case PlayerDataSortType.UncapCountAsc: return "限界突破少ない順";
                case PlayerDataSortType.UncapCountDesc: return "限界突破多い順";
                case PlayerDataSortType.TotalPowerAsc: return "総合力低い順";
                case PlayerDataSortType.TotalPowerDesc: return "総合力高い順";
                // The friendship labels say ascending and descending outright instead of naming a
                // low or high end like the others.
                case PlayerDataSortType.FriendshipAsc: return "親愛度昇順";
                case PlayerDataSortType.FriendshipDesc: return "親愛度降順";
                case PlayerDataSortType.HpAsc: return "HP低い順";
                case PlayerDataSortType.HpDesc: return "HP高い順";
                case PlayerDataSortType.AttackAsc: return "攻撃力低い順";
                case PlayerDataSortType.AttackDesc: return "攻撃力高い順";
                case PlayerDataSortType.DefenceAsc: return "防御力低い順";
                case PlayerDataSortType.DefenceDesc: return "防御力高い順";
                case PlayerDataSortType.ActivityAsc: return "移動力低い順";
                case PlayerDataSortType.ActivityDesc: return "移動力高い順";
                // NameAsc, CategorizeAsc and SpecifiedUnitDesc each have a label for one direction
                // only; no opposite-direction label exists in this switch.
                case PlayerDataSortType.NameAsc: return "名前50音順";
                case PlayerDataSortType.MealEffectAsc: return "食事効果低い順";
                case PlayerDataSortType.MealEffectDesc: return "食事効果高い順";
                case PlayerDataSortType.CreationTimeAsc: return "所要時間短い順";
                case PlayerDataSortType.CreationTimeDesc: return "所要時間長い順";
                case PlayerDataSortType.AccessoryEffectAsc: return "装飾品効果低い順";
                case PlayerDataSortType.AccessoryEffectDesc: return "装飾品効果高い順";
                case PlayerDataSortType.CategorizeAsc: return "種別順";
                case PlayerDataSortType.QuantityAsc: return "所持数少ない順";
                case PlayerDataSortType.QuantityDesc: return "所持数多い順";
                case PlayerDataSortType.FishingQuantityAsc: return "釣った数少ない順";
                case PlayerDataSortType.FishingQuantityDesc: return "釣った数多い順";
                case PlayerDataSortType.FishingMaxAsc: return "サイズ小さい順";
                case PlayerDataSortType.FishingMaxDesc: return "サイズ大きい順";
                // The raid labels use the enum's Dsc spelling and a short "remaining: short/long"
                // form instead of the 順 suffix used elsewhere.
                case PlayerDataSortType.RaidTimeAsc: return "残り時間：短";
                case PlayerDataSortType.RaidTimeDsc: return "残り時間：長";
                case PlayerDataSortType.RaidHpAsc: return "残りHP：少";
                case PlayerDataSortType.RaidHpDsc: return "残りHP：多";
                case PlayerDataSortType.RaidLevelAsc: return "レイドボスLv：低";
                case PlayerDataSortType.RaidLevelDsc: return "レイドボスLv：高";
                case PlayerDataSortType.SpecifiedUnitDesc: return "指定ユニット順";
                case PlayerDataSortType.EventHeldAsc: return "開催日昇順";
                case PlayerDataSortType.EventHeldDesc: return "開催日降順";
            }
            return "???";
        }

        /// <summary>
        /// そのデータタイプで使用できるソートなのか
        /// </summary>
        public static bool IsAvailable(PlayerDataType dataType, PlayerDataSortType sortType)
        {
            // Each case allocates a new array on every call and scans it linearly. The longest
            // list has twenty entries, so each check is a short scan.
            switch(dataType)
            {
                // Units may sort by level, rarity, date obtained, uncap count, total power, the
                // four stats and name.
                case PlayerDataType.Unit:
                    return new[]
                    {
                        PlayerDataSortType.LevelAsc, PlayerDataSortType.LevelDesc,
                        PlayerDataSortType.RarityAsc, PlayerDataSortType.RarityDesc,
                        PlayerDataSortType.DateAsc, PlayerDataSortType.DateDesc,
                        PlayerDataSortType.UncapCountAsc, PlayerDataSortType.UncapCountDesc,
                        PlayerDataSortType.TotalPowerAsc, PlayerDataSortType.TotalPowerDesc,
                        PlayerDataSortType.HpAsc, PlayerDataSortType.HpDesc,
                        PlayerDataSortType.AttackAsc, PlayerDataSortType.AttackDesc,
                        PlayerDataSortType.DefenceAsc, PlayerDataSortType.DefenceDesc,
                        PlayerDataSortType.ActivityAsc, PlayerDataSortType.ActivityDesc,
                        PlayerDataSortType.NameAsc,
                    }.Contains(sortType);
                // Guardian, Accessory and Weapon share one list. Plus value takes the place of
                // level and uncap count, and name sorting is not offered.
                case PlayerDataType.Guardian:
                case PlayerDataType.Accessory:
                case PlayerDataType.Weapon:
                    return new[]
                    {
                        PlayerDataSortType.PlusValueAsc, PlayerDataSortType.PlusValueDesc,
                        PlayerDataSortType.RarityAsc, PlayerDataSortType.RarityDesc,
                        PlayerDataSortType.DateAsc, PlayerDataSortType.DateDesc,
                        PlayerDataSortType.TotalPowerAsc, PlayerDataSortType.TotalPowerDesc,
                        PlayerDataSortType.HpAsc, PlayerDataSortType.HpDesc,
                        PlayerDataSortType.AttackAsc, PlayerDataSortType.AttackDesc,
                        PlayerDataSortType.DefenceAsc, PlayerDataSortType.DefenceDesc,
                        PlayerDataSortType.ActivityAsc, PlayerDataSortType.ActivityDesc,
                    }.Contains(sortType);
                // Presents may only sort by receive deadline. Any other sort type returns false,
                // for example RarityAsc.
                case PlayerDataType.Present:
                    return new[]
                    {
                        PlayerDataSortType.ReceiveAsc, PlayerDataSortType.ReceiveDesc,
                    }.Contains(sortType);
                // MealRecipe and CreationRecipe carry identical lists in separate cases, so
                // editing one list leaves the other unchanged.
                case PlayerDataType.MealRecipe:
                    return new[]
                    {
                        PlayerDataSortType.CreationTimeAsc, PlayerDataSortType.CreationTimeDesc,
                        PlayerDataSortType.QuantityAsc, PlayerDataSortType.QuantityDesc,
                        PlayerDataSortType.NameAsc,
                    }.Contains(sortType);
                case PlayerDataType.CreationRecipe:
                    return new[]
                    {
                        PlayerDataSortType.CreationTimeAsc, PlayerDataSortType.CreationTimeDesc,
                        PlayerDataSortType.QuantityAsc, PlayerDataSortType.QuantityDesc,
                        PlayerDataSortType.NameAsc,
                    }.Contains(sortType);
                // Dear presents allow the single category sort plus the quantity pair.
                case PlayerDataType.DearPresent:
                    return new[]
                    {
                        PlayerDataSortType.CategorizeAsc,
                        PlayerDataSortType.QuantityAsc, PlayerDataSortType.QuantityDesc,
                    }.Contains(sortType);
                // Fishing notes allow name, catch count and size sorts only.
                case PlayerDataType.FishingNote:
                    return new[]
                    {
                        PlayerDataSortType.NameAsc,
                        PlayerDataSortType.FishingQuantityAsc, PlayerDataSortType.FishingQuantityDesc,
                        PlayerDataSortType.FishingMaxAsc, PlayerDataSortType.FishingMaxDesc,
                    }.Contains(sortType);
                // The unit album allows rarity and name, while the guardian album below allows
                // rarity only.
                case PlayerDataType.UnitAlbum:
                    return new[]
                    {
                        PlayerDataSortType.RarityAsc, PlayerDataSortType.RarityDesc,
                        PlayerDataSortType.NameAsc,
                    }.Contains(sortType);
                case PlayerDataType.GuardianAlbum:
                    return new[]
                    {
                        PlayerDataSortType.RarityAsc, PlayerDataSortType.RarityDesc,
                    }.Contains(sortType);
                // Friends may sort by last login, level and total power. A Friend check for
                // NameAsc, for example, returns false.
                case PlayerDataType.Friend:
                    return new[]
                    {
                        PlayerDataSortType.LastLoginDesc, PlayerDataSortType.LastLoginAsc,
                        PlayerDataSortType.LevelDesc, PlayerDataSortType.LevelAsc,
                        PlayerDataSortType.TotalPowerAsc, PlayerDataSortType.TotalPowerDesc,
                    }.Contains(sortType);
                // Raid quests allow only the raid-specific time, HP and level pairs, none of the
                // general sorts.
                case PlayerDataType.RaidQuest:
                    return new[]
                    {
                        PlayerDataSortType.RaidTimeAsc, PlayerDataSortType.RaidTimeDsc,
                        PlayerDataSortType.RaidHpAsc, PlayerDataSortType.RaidHpDsc,
                        PlayerDataSortType.RaidLevelAsc, PlayerDataSortType.RaidLevelDsc,
                    }.Contains(sortType);
                // The three vote cases each repeat the same rarity and name set.
                case PlayerDataType.VoteUnit:
                    return new[]
                    {
                        PlayerDataSortType.RarityAsc,PlayerDataSortType.RarityDesc,
                        PlayerDataSortType.NameAsc,
                    }.Contains(sortType);
                case PlayerDataType.VoteGuardian:
                    return new[]
                    {
                        PlayerDataSortType.RarityAsc,PlayerDataSortType.RarityDesc,
                        PlayerDataSortType.NameAsc,
                    }.Contains(sortType);
                case PlayerDataType.VoteAccessory:
                    return new[]
                    {
                        PlayerDataSortType.RarityAsc,PlayerDataSortType.RarityDesc,
                        PlayerDataSortType.NameAsc,
                    }.Contains(sortType);
                // Same set as Unit, plus SpecifiedUnitDesc, which appears in no other list.
                case PlayerDataType.ExpeditionUnit:
                    return new[]
                    {
                        PlayerDataSortType.LevelAsc, PlayerDataSortType.LevelDesc,
                        PlayerDataSortType.RarityAsc, PlayerDataSortType.RarityDesc,
                        PlayerDataSortType.DateAsc, PlayerDataSortType.DateDesc,
                        PlayerDataSortType.UncapCountAsc, PlayerDataSortType.UncapCountDesc,
                        PlayerDataSortType.TotalPowerAsc, PlayerDataSortType.TotalPowerDesc,
                        PlayerDataSortType.HpAsc, PlayerDataSortType.HpDesc,
                        PlayerDataSortType.AttackAsc, PlayerDataSortType.AttackDesc,
                        PlayerDataSortType.DefenceAsc, PlayerDataSortType.DefenceDesc,
                        PlayerDataSortType.ActivityAsc, PlayerDataSortType.ActivityDesc,
                        PlayerDataSortType.NameAsc,
                        PlayerDataSortType.SpecifiedUnitDesc,
                    }.Contains(sortType);
                // Profile degrees allow date obtained and name.
                case PlayerDataType.ProfileDegree:
                    return new[]
                    {
                        PlayerDataSortType.DateAsc, PlayerDataSortType.DateDesc,
                        PlayerDataSortType.NameAsc,
                    }.Contains(sortType);
                // Office scenarios allow only the event-held date pair.
                case PlayerDataType.OfficeScenario:
                    return new[]
                    {
                        PlayerDataSortType.EventHeldAsc, PlayerDataSortType.EventHeldDesc
                    }.Contains(sortType);
                // Any data type not listed above accepts every sort type. For example, any such
                // type asked about RaidHpAsc returns true.
                default:
                    return true;
            }
        }
    }
}
