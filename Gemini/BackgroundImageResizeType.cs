/*
 * NativeSize, 0, is the default; FitWidthOrHeight is 4, by declaration order.
 */
namespace Gemini
{
    /// <summary>
    /// 背景画像を親に合わせる方法（BackgroundImageResizer）
    /// </summary>
    public enum BackgroundImageResizeType
    {
        NativeSize,
        Fit,
        FitWidth,
        FitHeight,
        FitWidthOrHeight,
    }
}
