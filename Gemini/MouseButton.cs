namespace Gemini
{
    /// <summary>
    /// マウスのボタン。Left/Right/Middle は Input.GetMouseButton の番号と同じ。ホイールは続く番号。
    /// </summary>
    public enum MouseButton
    {
        Left = 0,
        Right = 1,
        Middle = 2,
        WheelUp = 3,
        WheelDown = 4,
    }
}
