namespace Gemini
{
    /// <summary>
    /// Unity のレイヤ番号
    /// </summary>
    public enum Layer
    {
        Default = 0,
    }
}
