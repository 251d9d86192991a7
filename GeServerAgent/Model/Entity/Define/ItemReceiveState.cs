namespace GeServerAgent.Model.Entity.Define
{
    public enum ItemReceiveState
    {
        Expired = 0,
        DateExpired = 1,
        Surrender = 2,
        FriendPointExceed = 3,
        ExpireDateExceeded = 4,
        ItemNumberExceeded = 5,
        Receiving = 6,
        Expire = 7,
    }
}
