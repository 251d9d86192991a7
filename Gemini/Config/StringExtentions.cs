using GeServerAgent.Model.Config;

namespace Gemini.Config
{
    /// <summary>
    /// Joins and picks the texts the configs are built from.
    /// </summary>
    public static class StringExtentions
    {
        /// <summary>
        /// The text with the other appended, e.g. "AbilityIcon_".Combine("bg") is "AbilityIcon_bg".
        /// </summary>
        public static string Combine(this string text, string other)
        {
            return text + other;
        }

        /// <summary>
        /// The text for the edition that runs: the first for the all-ages one, the second for the
        /// adult one (EnvironmentConfig.IsR18), which keeps the first when it is empty.
        /// </summary>
        public static string GetSwitchString(string text, string r18Text)
        {
            return EnvironmentConfig.IsR18 && !string.IsNullOrEmpty(r18Text) ? r18Text : text;
        }
    }
}
