/*
 * Supplies ability label strings: seven constant names, each with a property that joins the shared
 * Ability prefix to that name through the Combine extension.
 */
namespace Gemini.Config
{

    /// <summary>
    /// プレイヤー持ち物能力値設定クラス
    /// </summary>
    public static class PlayerDataAbilityConfig
    {
        /// <summary>
        /// This prefix is the first argument of all seven Exploring properties.
        /// </summary>
        public const string Ability = "アビリティ:";
        public const string TreasureBox = "開錠";
        public const string TreasureMine = "採掘";
        public const string TreasureTake = "採取";
        public const string TreasureFruit = "収穫";
        public const string TreasureExtract = "摘出";
        public const string Fly = "飛行";
        public const string Damage = "破壊";
        /// <summary>
        /// Each getter builds its string again on every read and caches nothing, so the result
        /// depends entirely on how StringExtentions defines Combine.
        /// </summary>
        public static string ExploringTreasureBox { get { return Ability.Combine(TreasureBox); } }

        public static string ExploringTreasureMine { get { return Ability.Combine(TreasureMine); } }

        public static string ExploringTreasureTake { get { return Ability.Combine(TreasureTake); } }

        public static string ExploringTreasureFruit { get { return Ability.Combine(TreasureFruit); } }

        public static string ExploringTreasureExtract { get { return Ability.Combine(TreasureExtract); } }

        public static string ExploringFly { get { return Ability.Combine(Fly); } }

        public static string ExploringDamage { get { return Ability.Combine(Damage); } }

    }
}
