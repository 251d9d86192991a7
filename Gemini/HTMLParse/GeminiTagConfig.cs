/*
 * Holds string patterns for the custom unit and item tags: a regular expression that recognises
 * each opening tag, and literal prefixes and closing strings for plain text searches.
 */
namespace Gemini.HTMLParse
{
    public static class GeminiTagConfig
    {
        // 開始時：前方一致検索判定用
        public const string Regex_Unit_Start = @"<@unit=.*?>";

        // 終了時：後方一致検索（部分一致検索）
        // ユニットタグ
        public const string Tag_Unit_Start = "<@unit=";
        public const string Tag_Unit_End = "</@unit>";

        // 開始時：前方一致検索判定用
        public const string Regex_Item_Start = @"<@i[0-9]+?=";

        // 終了時：後方一致検索（部分一致検索）
        // アイテムタグ
        public const string Tag_Item_Start = "<@i";
        public const string Tag_Item_End = "</@item>";
    }
}
