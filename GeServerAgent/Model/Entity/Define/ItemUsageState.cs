namespace GeServerAgent.Model.Entity.Define
{
    public enum ItemUsageState
    {
        IsFullST = 0,
        IsFullRP = 1,
        UsageLimitExceeded = 2,
        ExpiredTime = 3,
        TimeOver = 4,
        Expired = 5,
        EXPIRE = 6,
        LimitExpired = 7,
        OverUseLimit = 8,
        Expire = 9,
        Correct = 10,
        Expiration = 11,
        Ok = 12,
    }
}
