namespace Gemini
{
    /// <summary>Where a shooting bullet flies: a compass direction, or an offset from the shooter (None: straight ahead).</summary>
    public enum BulletDirection
    {
        None,
        Up,
        UpRight,
        Right,
        DownRight,
        Down,
        DownLeft,
        Left,
        UpLeft,
        OffsetTop,
        OffsetDown,
        OffsetCenter,
    }
}
