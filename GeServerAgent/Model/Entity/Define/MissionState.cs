namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>
    /// A mission's state. The mission list's panel names the same states of a mission otherwise:
    /// UnEarned (Started), Earned (Finished: the reward waits) and Cleared (Received); the home
    /// screen names a sheet whose reward waits CompleteNotReceive (Completed).
    /// </summary>
    public enum MissionState
    {
        Finished = 0,
        Started = 1,
        Received = 2,
        Expired = 3,
        Accepted = 4,
        Clear = 5,
        Achieved = 6,
        CompleteNotReceive = Completed,
        UnEarned = Started,
        Cleared = Received,
        Earned = Finished,
        Lock = 11,
        Active = 12,
        Challenging = 13,
        Completed = 14,
    }
}
