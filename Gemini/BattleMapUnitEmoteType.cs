namespace Gemini
{
    /// <summary>
    /// バトルマップのユニットの感情表現
    /// </summary>
    public enum BattleMapUnitEmoteType
    {
        None,
    }
}
