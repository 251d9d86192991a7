namespace GeServerAgent.Model.Entity.Define
{
    public enum MissionState
    {
        Finished = 0,
        Started = 1,
        Received = 2,
        Expired = 3,
        Accepted = 4,
        Clear = 5,
        Achieved = 6,
        CompleteNotReceive = 7,
        UnEarned = 8,
        Cleared = 9,
        Earned = 10,
        Lock = 11,
        Active = 12,
        Challenging = 13,
        Completed = 14,
    }
}
