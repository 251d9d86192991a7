/*
 * Supplies the names for drawing a battle medal from one shared sprite atlas: the atlas bundle and
 * asset, and sprite names for the medal's background, level frame, icon, scale variant and effect
 * icon. Each getter is a pure mapping from an enum, flag or number to a string, and a caller
 * combines several of them to assemble one medal. Unmapped enum values come back as an empty
 * string for backgrounds but as null for effects, so callers must handle both.
 */
using GeServerAgent.Model.Entity.Define;

namespace Gemini.Config
{
    public class BattleMedalImageAtlasConfig
    {
        /// <summary>
        /// The bundle name is all lowercase, while the asset path inside it spells battleMedal in
        /// mixed case.
        /// </summary>
        public static string GetSkillMedalAssetBundleName()
        {
            return "spriteatlas/battlemedal.ab";
        }

        public static string GetSkillMedallAssetName()
        {
            return "assets/spriteatlas/battleMedal.spriteatlas";
        }

        /// <summary>
        /// スキルメダル枠装飾名を取得
        /// </summary>
        public static string GetSkillMedalBackgroundName(BattleMedalType medalType)
        {
            // Only Power, Technique and Bless have a background; any other medal type returns an
            // empty string, not null.
            switch (medalType)
            {
                case BattleMedalType.Power: return "bg_power";
                case BattleMedalType.Technique: return "bg_technique";
                case BattleMedalType.Bless: return "bg_bless";
            }
            return string.Empty;
        }

        /// <summary>
        /// スキルメダルLv装飾名を取得
        /// </summary>
        /// <param name="isGood">属性が優位か</param>
        /// <param name="isBurst">はまり時か</param>
        public static string GetSkillMedalFrameName(bool isGood, bool isBurst)
        {
            // Burst takes priority over advantage. Burst with either isGood value gives rainbow.
            // Without burst, isGood true gives gold and false gives silver.
            if (isBurst)
            {
                return "rainbow";
            }
            return isGood ? "gold" : "silver";
        }

        /// <summary>
        /// スキルメダルアイコン名を取得
        /// </summary>
        public static string GetSkillMedalIconName(string resourceId)
        {
            // The resource id itself is the sprite name, passed through unchanged, null included.
            return resourceId;
        }

        /// <summary>
        /// スキルメダルスケールの名前を取得
        /// </summary>
        public static string GetSkillMedalScaleFactorName(float scaleFactor)
        {
            // Thresholds are checked in rising order, and each range is half-open. 1.4 gives null,
            // meaning no scaled variant. 1.5 and 1.99 give 150percent, 2.0 and 2.99 give
            // 200percent, and 3.0 or more gives 300percent. NaN fails every comparison and so
            // lands on 300percent.
            if (scaleFactor < 1.5f)
            {
                return null;
            }
            if (scaleFactor < 2.0f)
            {
                return "150percent";
            }
            if (scaleFactor < 3.0f)
            {
                return "200percent";
            }
            return "300percent";
        }
        
        

        /// <summary>
        /// スキルメダルエフェクト名を取得
        /// </summary>
        public static string GetSkillMedalEffectName(BattleMedalEffectIconType iconType)
        {
            // Each listed icon type maps to a lowercase sprite name, keeping the + and underscores
            // as written; a value with no case here returns null.
            switch (iconType)
            {
                case BattleMedalEffectIconType.AttackPlus_Dark: return "attack+_dark";
                case BattleMedalEffectIconType.AttackPlus_Earth: return "attack+_earth";
                case BattleMedalEffectIconType.AttackPlus_Fire: return "attack+_fire";
                case BattleMedalEffectIconType.AttackPlus_Light: return "attack+_light";
                case BattleMedalEffectIconType.AttackPlus_Water: return "attack+_water";
                case BattleMedalEffectIconType.AttackPlus_Wind: return "attack+_wind";
                case BattleMedalEffectIconType.AvoidDeath: return "avoid_death";
                case BattleMedalEffectIconType.Barrier_Dark: return "barrier_dark";
                case BattleMedalEffectIconType.Barrier_Earth: return "barrier_earth";
                case BattleMedalEffectIconType.Barrier_Fire: return "barrier_fire";
                case BattleMedalEffectIconType.Barrier_Light: return "barrier_light";
                case BattleMedalEffectIconType.Barrier_Water: return "barrier_water";
                case BattleMedalEffectIconType.Barrier_Wind: return "barrier_wind";
                case BattleMedalEffectIconType.Blind: return "blind";
                case BattleMedalEffectIconType.DamageCut: return "damagecut";
                case BattleMedalEffectIconType.DeffenceDown: return "deffence_down";
                case BattleMedalEffectIconType.DeffenceUp: return "deffence_up";
                case BattleMedalEffectIconType.Fear: return "fear";
                case BattleMedalEffectIconType.Freeze: return "freeze";
                case BattleMedalEffectIconType.HateControl: return "hatecontrol";
                case BattleMedalEffectIconType.Hp_Down: return "hp_down";
                case BattleMedalEffectIconType.Hp_Up: return "hp_up";
                case BattleMedalEffectIconType.Panic: return "panic";
                case BattleMedalEffectIconType.Paralysis: return "paralysis";
                case BattleMedalEffectIconType.Poison: return "poison";
                case BattleMedalEffectIconType.Protection: return "protection";
                case BattleMedalEffectIconType.Regenerate: return "regenerate";
                case BattleMedalEffectIconType.Scald: return "scald";
                case BattleMedalEffectIconType.Silent: return "silent";
                case BattleMedalEffectIconType.Sleep: return "sleep";
                case BattleMedalEffectIconType.Stone: return "stone";
                case BattleMedalEffectIconType.Stun: return "stun";
                case BattleMedalEffectIconType.TensionControl: return "tensioncontrol";
                case BattleMedalEffectIconType.Charm: return "charm";
            }
            return null;
        }
    }
}
