namespace Gemini
{
    /// <summary>
    /// What a guardian slot of a squad shows (GuardianPanel): the guardian, an empty slot or a
    /// locked one. The value is the index of the slot's root object.
    /// </summary>
    public enum GuardianIconType
    {
        Guardian = 0,
        Empty = 1,
        Lock = 2,
    }
}
