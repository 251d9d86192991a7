namespace Gemini
{
    public static class StringExtentions
    {
        /// <summary>
        /// The text with each of the given parts replaced by the replacement, in order, e.g.
        /// "a\\nb".ChangeAtoB("\n", "\\n", "&lt;br&gt;") is "a\nb".
        /// </summary>
        public static string ChangeAtoB(this string text, string replacement, params string[] parts)
        {
            foreach (var part in parts)
            {
                if (!string.IsNullOrEmpty(part))
                {
                    text = text.Replace(part, replacement);
                }
            }
            return text;
        }
    }
}
