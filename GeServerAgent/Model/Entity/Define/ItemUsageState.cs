namespace GeServerAgent.Model.Entity.Define
{
    public enum ItemUsageState
    {
        IsFullST = 0,
        IsFullRP = 1,
        UsageLimitExceeded = 2,
        OverUseLimit = 2,
        ExpiredTime = 3,
        TimeOver = 3,
        Expired = 3,
        EXPIRE = 3,
        LimitExpired = 3,
        Expire = 3,
        Expiration = 3,
        Correct = 4,
        Ok = 4,
    }
}
