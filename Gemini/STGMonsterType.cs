namespace Gemini
{
    /// <summary>What a shooting monster is drawn as: a plain monster image or a unit's Spine.</summary>
    public enum STGMonsterType
    {
        Basic,
        Unit,
    }
}
