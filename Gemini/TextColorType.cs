/*
 * Each value names the text colour first, then the outline colour.
 */
namespace Gemini
{
    /// <summary>
    /// 文字色と縁取り色の組み合わせ
    /// </summary>
    public enum TextColorType
    {
        TextWhite_LineBlue,
        TextRed_LineWhite,
        TextWhite_LineBrown,
        TextYellow_LineBlue,
    }
}
