namespace GeServerAgent.Model.Entity.Define
{
    public enum RaidBattleStartState
    {
        Started = 0,
        Defeated = 1,
        Expired = 2,
        KeyExpired = 3,
        RaidFinished = 4,
        RaidQuestStarted = 5,
    }
}
