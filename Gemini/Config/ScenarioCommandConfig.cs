/*
 * Holds scenario command strings. Each one is read once, when the class initializes, from
 * StringExtentions.GetSwitchString, with the field's own name as the key and an empty string as
 * the second argument.
 */
namespace Gemini.Config
{
    /// <summary>
    /// シナリオの外部コマンド関連の設定値を扱うクラス
    /// </summary>
    public class ScenarioCommandConfig
    {
        /// <summary>
        /// These fields are public and not readonly, so any code can overwrite them after
        /// initialization. Their initializers run in declaration order.
        /// </summary>
        public static string oti1 = StringExtentions.GetSwitchString("oti1", "");

        public static string oti2 = StringExtentions.GetSwitchString("oti2", "");

        public static string niko1 = StringExtentions.GetSwitchString("niko1", "");

        public static string niko2 = StringExtentions.GetSwitchString("niko2", "");

        public static string biku1 = StringExtentions.GetSwitchString("biku1", "");

        public static string biku2 = StringExtentions.GetSwitchString("biku2", "");

        public static string wara = StringExtentions.GetSwitchString("wara", "");

        public static string oko = StringExtentions.GetSwitchString("oko", "");

        public static string hiku = StringExtentions.GetSwitchString("hiku", "");

        public static string buri = StringExtentions.GetSwitchString("buri", "");

        public static string haji = StringExtentions.GetSwitchString("haji", "");

        public static string kowa = StringExtentions.GetSwitchString("kowa", "");

        public static string ase = StringExtentions.GetSwitchString("ase", "");

        public static string hatena = StringExtentions.GetSwitchString("hatena", "");

        public static string moya = StringExtentions.GetSwitchString("moya", "");

        /// <summary>
        /// Every entry passes a key identical to its field name; keep that pattern when adding or
        /// renaming a field.
        /// </summary>
        public static string tere = StringExtentions.GetSwitchString("tere", "");
    }
}
