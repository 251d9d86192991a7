namespace Gemini
{
    /// <summary>The battle map abilities a unit icon shows a badge for (UnitAbilityIconBattleMapParser).</summary>
    public enum UnitAbilityIconNameType
    {
        ExploringTreasureBox,
        ExploringTreasureTake,
        ExploringTreasureFruit,
        ExploringTreasureMine,
        ExploringTreasureExtract,
        ExploringFly,
        ExploringDamage,
    }
}
