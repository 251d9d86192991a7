namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>
    /// Medal kind of an enemy squad, valued as BattleMedalType.
    /// </summary>
    public enum EnemySquadType
    {
        Power = 1,
        Technic = 2,
        Bless = 3,
    }
}
