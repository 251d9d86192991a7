namespace GeServerAgent.Model.Entity.Define
{
    public enum ItemReceiveState
    {
        Expired = 0,
        DateExpired = 0,
        ExpireDateExceeded = 0,
        Expire = 0,
        Surrender = 1,
        FriendPointExceed = 2,
        ItemNumberExceeded = 3,
        Receiving = 4,
    }
}
