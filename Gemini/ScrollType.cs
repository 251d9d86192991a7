namespace Gemini
{
    /// <summary>
    /// CommonScrollbar のボタンでのスクロールの向き
    /// </summary>
    public enum ScrollType
    {
        Neutral,
        Up,
        Down,
    }
}
