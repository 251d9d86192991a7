namespace Gemini.HTMLParse
{
    // HTML解析で内部的に利用しているタグタイプ定数
    public enum GeminiHTMLTagType
    {
        /// <summary>
        /// Explicit values let stored or compared numbers stay stable; keep existing numbers when
        /// adding tags.
        /// </summary>
        Text = 0, // テキスト部分
        Unit = 1, // ユニットタグ
        Item = 2, // アイテムタグ
        Br = 3, // 改行タグ
        Hr = 4, // 水平線タグ
        SpanStart = 5, // スパンタグ(開始)
        SpanEnd = 6, // スパンタグ(終了)
        DivStart = 7, // Divタグ(開始)
        DivEnd = 8, // Divタグ(終了)
        Bold = 9, // 太字タグ
    }
}
