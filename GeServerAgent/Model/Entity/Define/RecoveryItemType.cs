namespace GeServerAgent.Model.Entity.Define
{
    public enum RecoveryItemType
    {
        Stamina = 0,
        RaidPoint = 1,
        ST = 2,
        RP = 3,
    }
}
