namespace Gemini
{
    /// <summary>How a shooting bullet moves: straight (normal) or following its target (homing).</summary>
    public enum BulletType
    {
        Standerd,
        normal,
        homing,
    }
}
