namespace Gemini
{
    /// <summary>
    /// The badges a unit icon takes turns showing (UnitStatusPanel): new, in a squad, support
    /// unit, squad leader. The panel cycles through the four by value.
    /// </summary>
    public enum IconStatusType
    {
        New = 0,
        InSquad = 1,
        Support = 2,
        Leader = 3,
    }
}
