using System;
using System.Globalization;
using System.Linq;
using System.Text;
using GeServerAgent.Core;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// Corrects what a player typed into an input field before it is sent: characters the game's
    /// texts cannot show are left out, and the words of the NG word master ("ng_word", one word a
    /// row) are covered with '*', one per character. The field is left showing the corrected text.
    /// </summary>
    public static class InputFieldExtentions
    {
        public enum TextCorrectState
        {
            None,
            RemoveUnacceptableCharacter,
            ReplaceNgWord,
            RemoveUnacceptableCharacterAndReplaceNgWord,
        }

        const string NgWordMasterName = "ng_word";

        /// <summary>
        /// The text without its unacceptable characters, e.g. "ab\uD83D\uDE00c" gives "abc" and
        /// RemoveUnacceptableCharacter; a text with none comes back as it is, with None.
        /// </summary>
        public static (string CorrectedText, TextCorrectState State) CorrectText(this InputField inputField, string text)
        {
            text = text ?? string.Empty;
            var builder = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                if (IsAcceptable(c))
                {
                    builder.Append(c);
                }
            }
            var corrected = builder.ToString();
            inputField.text = corrected;
            return (corrected, corrected.Length < text.Length ? TextCorrectState.RemoveUnacceptableCharacter : TextCorrectState.None);
        }

        /// <summary>
        /// CorrectText, then each NG word in the corrected text covered with '*' (letter case is
        /// not told apart). The state tells which of the two changed the text.
        /// </summary>
        public static (string CorrectedText, TextCorrectState State) ReplaceAndCorrectText(this InputField inputField, string text)
        {
            var result = inputField.CorrectText(text);
            var replaced = result.CorrectedText;
            foreach (var word in MasterData.GetRows(NgWordMasterName).Select(row => row.GetString("word")).Where(w => !string.IsNullOrEmpty(w)))
            {
                for (var index = replaced.IndexOf(word, StringComparison.OrdinalIgnoreCase); index >= 0; index = replaced.IndexOf(word, index + word.Length, StringComparison.OrdinalIgnoreCase))
                {
                    replaced = replaced.Substring(0, index) + new string('*', word.Length) + replaced.Substring(index + word.Length);
                }
            }
            if (replaced == result.CorrectedText)
            {
                return result;
            }
            inputField.text = replaced;
            var removed = result.State == TextCorrectState.RemoveUnacceptableCharacter;
            return (replaced, removed ? TextCorrectState.RemoveUnacceptableCharacterAndReplaceNgWord : TextCorrectState.ReplaceNgWord);
        }

        /// <summary>
        /// False for what the game's fonts have no glyph for: characters outside the basic plane
        /// (emoji and the like, written as surrogate pairs), emoji variation selectors, control
        /// characters other than the line break, invisible format characters, private-use and
        /// unassigned code points.
        /// </summary>
        static bool IsAcceptable(char c)
        {
            if (c == '\n')
            {
                return true;
            }
            if ('\uFE00' <= c && c <= '\uFE0F')
            {
                return false;
            }
            switch (CharUnicodeInfo.GetUnicodeCategory(c))
            {
                case UnicodeCategory.Surrogate:
                case UnicodeCategory.Control:
                case UnicodeCategory.Format:
                case UnicodeCategory.PrivateUse:
                case UnicodeCategory.OtherNotAssigned:
                    return false;
                default:
                    return true;
            }
        }
    }
}
