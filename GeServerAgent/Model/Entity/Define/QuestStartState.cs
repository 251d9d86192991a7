namespace GeServerAgent.Model.Entity.Define
{
    public enum QuestStartState
    {
        Started = 0,
        NeedRecoverStamina = 1,
        DayUpdate = 2,
        LimitEmpty = 3,
        UsableKeyExpired = 4,
        Success = 5,
        NotChallengeable = 6,
        Fail = 7,
    }
}
