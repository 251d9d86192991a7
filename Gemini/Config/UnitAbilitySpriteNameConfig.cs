/*
 * Builds ability icon sprite names by chaining the Combine extension, imported with using static.
 * LeftUp properties join AbilityIcon_, Icon1_ and an item token, while Bottom properties use
 * Icon2_ instead. The two background properties join AbilityIcon_ directly to a background token.
 * Every getter rebuilds its string on each read.
 */
using static Gemini.Config.StringExtentions;

namespace Gemini.Config
{
    public static class UnitAbilitySpriteNameConfig
    {
        /// <summary>
        /// The first segment of every property below.
        /// </summary>
        const string AbilityIcon = "AbilityIcon_";
        /// <summary>
        /// Icon1_ marks the LeftUp set and Icon2_ marks the Bottom set. Apart from that, both sets
        /// use the same nine item tokens.
        /// </summary>
        const string Icon1       = "Icon1_";
        const string Icon2       = "Icon2_";
        const string Bg          = "bg";
        const string TextBg      = "Textbg";
        const string Flask       = "flask";
        const string Gloves      = "gloves";
        const string Key         = "key";
        const string Pickel      = "pickel";
        /// <summary>
        /// The token is "punch" even though the constant is named Damage. The Damage properties
        /// below refer to it with the class prefix.
        /// </summary>
        const string Damage      = "punch";
        const string Scissors    = "scissors";
        const string Shovel      = "shovel";
        const string Trap        = "trap";
        const string Wing        = "wing";
        /// <summary>
        /// LeftUpBg uses Bg and BottomBg uses TextBg, and neither has an Icon segment.
        /// </summary>
        public static string LeftUpBg {get { return UnitAbilitySpriteNameConfig.AbilityIcon.Combine(Bg); }}
        /// <summary>
        /// Item tokens: TreasureExtract uses flask, TreasureTake gloves, TreasureBox key,
        /// TreasureMine pickel, Damage punch and TreasureFruit scissors; Shovel, Trap and Fly use
        /// shovel, trap and wing.
        /// </summary>
        public static string LeftUpTreasureExtract { get { return UnitAbilitySpriteNameConfig.AbilityIcon.Combine(Icon1).Combine(Flask); } }
        public static string LeftUpTreasureTake { get { return UnitAbilitySpriteNameConfig.AbilityIcon.Combine(Icon1).Combine(Gloves); } }
        public static string LeftUpTreasureBox { get { return UnitAbilitySpriteNameConfig.AbilityIcon.Combine(Icon1).Combine(Key); } }
        public static string LeftUpTreasureMine { get { return UnitAbilitySpriteNameConfig.AbilityIcon.Combine(Icon1).Combine(Pickel); } }
        public static string LeftUpDamage { get { return UnitAbilitySpriteNameConfig.AbilityIcon.Combine(Icon1).Combine(UnitAbilitySpriteNameConfig.Damage); } }
        public static string LeftUpTreasureFruit { get { return UnitAbilitySpriteNameConfig.AbilityIcon.Combine(Icon1).Combine(Scissors); } }
        public static string LeftUpShovel { get { return UnitAbilitySpriteNameConfig.AbilityIcon.Combine(Icon1).Combine(Shovel); } }
        public static string LeftUpTrap { get { return UnitAbilitySpriteNameConfig.AbilityIcon.Combine(Icon1).Combine(Trap); } }
        public static string LeftUpFly { get { return UnitAbilitySpriteNameConfig.AbilityIcon.Combine(Icon1).Combine(Wing); } }
        public static string BottomBg                 { get { return UnitAbilitySpriteNameConfig.AbilityIcon.Combine(TextBg); } }
        public static string BottomTreasureExtract { get { return UnitAbilitySpriteNameConfig.AbilityIcon.Combine(Icon2).Combine(Flask); } }
        public static string BottomTreasureTake { get { return UnitAbilitySpriteNameConfig.AbilityIcon.Combine(Icon2).Combine(Gloves); } }
        public static string BottomTreasureBox { get { return UnitAbilitySpriteNameConfig.AbilityIcon.Combine(Icon2).Combine(Key); } }
        public static string BottomTreasureMine { get { return UnitAbilitySpriteNameConfig.AbilityIcon.Combine(Icon2).Combine(Pickel); } }
        public static string BottomDamage { get { return UnitAbilitySpriteNameConfig.AbilityIcon.Combine(Icon2).Combine(UnitAbilitySpriteNameConfig.Damage); } }
        public static string BottomTreasureFruit { get { return UnitAbilitySpriteNameConfig.AbilityIcon.Combine(Icon2).Combine(Scissors); } }
        public static string BottomShovel { get { return UnitAbilitySpriteNameConfig.AbilityIcon.Combine(Icon2).Combine(Shovel); } }
        public static string BottomTrap { get { return UnitAbilitySpriteNameConfig.AbilityIcon.Combine(Icon2).Combine(Trap); } }
        /// <summary>
        /// The order of the Combine calls sets the order of the segments, so reordering a chain
        /// changes the resulting name.
        /// </summary>
        public static string BottomFly { get { return UnitAbilitySpriteNameConfig.AbilityIcon.Combine(Icon2).Combine(Wing); } }
    }
}
