/*
 * None, 0, is the default; Full is the highest value, 4.
 */
namespace Gemini
{
    /// <summary>
    /// フレームウィンドウの表示の種類
    /// </summary>
    public enum FrameWindowType
    {
        None,
        LeftOnly,
        RightOnly,
        LeftAndRight,
        Full,
    }
}
