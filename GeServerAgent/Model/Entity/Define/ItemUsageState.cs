namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>
    /// Whether an item can be used now; 0 (Ok) means it can.
    /// </summary>
    public enum ItemUsageState
    {
        Correct = 0,
        Ok = 0,
        IsFullST = 1,
        IsFullRP = 2,
        UsageLimitExceeded = 4,
        OverUseLimit = 4,
        ExpiredTime = 4,
        TimeOver = 4,
        Expired = 4,
        EXPIRE = 4,
        LimitExpired = 4,
        Expire = 4,
        Expiration = 4,
    }
}
