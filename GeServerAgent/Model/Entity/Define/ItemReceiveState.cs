namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>
    /// Whether a present can be received; 0 (Receiving) means it can.
    /// </summary>
    public enum ItemReceiveState
    {
        Receiving = 0,
        Expired = 1,
        DateExpired = 1,
        ExpireDateExceeded = 1,
        Expire = 1,
        Surrender = 2,
        FriendPointExceed = 3,
        ItemNumberExceeded = 4,
    }
}
