namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>
    /// The answer to a quest start; 0 (Success, Started) means the quest started.
    /// </summary>
    public enum QuestStartState
    {
        Started = 0,
        Success = 0,
        NeedRecoverStamina = 1,
        DayUpdate = 2,
        LimitEmpty = 3,
        UsableKeyExpired = 4,
        NotChallengeable = 5,
        Fail = 6,
    }
}
