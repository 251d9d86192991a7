/*
 * GridLayoutGroup, 0, is the default; VericalLayoutGroup and HorizontalLayoutGroup are 1 and 2.
 */
namespace Gemini
{
    /// <summary>
    /// リストの並べ方
    /// </summary>
    public enum BodyType
    {
        GridLayoutGroup,
        VericalLayoutGroup,
        HorizontalLayoutGroup,
    }
}
