namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>
    /// The answer to a raid battle start; 0 (Started) means the battle started.
    /// </summary>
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
