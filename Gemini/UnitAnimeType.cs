namespace Gemini
{
    /// <summary>
    /// Which of a unit's Spine figures to load: the value is the variation number that
    /// SpineAnimationManager.LoadUnitAnimationCoroutine takes (0 the unit as it is, 1 its
    /// limit-over form).
    /// </summary>
    public enum UnitAnimeType
    {
        CharaOnly = 0,
        LimitOver = 1,
    }
}
