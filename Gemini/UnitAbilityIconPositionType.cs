namespace Gemini
{
    /// <summary>Where a unit icon shows its ability badges: none, the upper left corner or along the bottom.</summary>
    public enum UnitAbilityIconPositionType
    {
        None,
        LeftUp,
        Bottom,
    }
}
