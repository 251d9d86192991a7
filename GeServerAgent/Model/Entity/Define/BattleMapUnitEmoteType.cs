namespace GeServerAgent.Model.Entity.Define
{
    public enum BattleMapUnitEmoteType
    {
        None = 0,
    }
}
