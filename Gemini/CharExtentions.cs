namespace Gemini
{
    /// <summary>
    /// The width class of a character as the game's texts measure it: half-width characters
    /// take part of a full-width cell, the upper-case letters more of it than the rest.
    /// </summary>
    public static class CharExtentions
    {
        /// <summary>
        /// True for a half-width character: the ASCII letters, digits, symbols and space
        /// (U+0020-U+007E) and the half-width katakana and their marks (U+FF61-U+FF9F).
        /// </summary>
        public static bool IsHalfChar(this char c)
        {
            return (' ' <= c && c <= '~') || ('\uFF61' <= c && c <= '\uFF9F');
        }

        /// <summary>
        /// True for a half-width upper-case letter (A-Z), the widest of the half-width characters.
        /// </summary>
        public static bool IsHalfUpperChar(this char c)
        {
            return 'A' <= c && c <= 'Z';
        }
    }
}
