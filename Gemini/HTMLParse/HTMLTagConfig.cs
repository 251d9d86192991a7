/*
 * Holds the HTML tag strings used when parsing markup: lazy regular expressions for whole opening
 * tags, and literal prefixes and closers for plain searches. Because .*? stops at the first
 * closing bracket, "<span.*?>" run on "<span a><b>" yields "<span a>" alone. Bold instead gets a
 * whole-element pattern running from <b> to the nearest </b>, and the horizontal rule strings are
 * uppercase.
 */
namespace Gemini.HTMLParse
{
    public static class HTMLTagConfig
    {
        // 改行
        public const string Tag_Br = "<br>";

        // 水平線
        public const string Regex_Hr = @"<HR.*?>";
        public const string Tag_Hr = "<HR";

        // スパン<span>（終了は部分一致）
        public const string Regex_Span_Start = @"<span.*?>";
        public const string Tag_Span_Start = "<span";
        public const string Tag_Span_End = "</span>";

        // Div<div>（終了は部分一致）
        public const string Regex_Div_Start = @"<div.*?>";
        public const string Tag_Div_Start = "<div";
        public const string Tag_Div_End = "</div>";

        // 太字<b>（終了は部分一致）
        public const string Regex_Bold_Short_Match = @"<b>.*?</b>";
        public const string Tag_Bold_Start = "<b>";
        public const string Tag_Bold_End = "</b>";

        // 前方・後方一致検索で、ブロックレベル要素以外のタグ取得用
        public const string Regex_Block_Start_Short_Match = @".*?<";

        // 短い一致検索。<から始まるもので取得
        // ワイルドカードは任意の文字列のため、それ以上に小さく検索
        public const string Regex_Tag_Short_Match = @"<.*?>";
    }
}
