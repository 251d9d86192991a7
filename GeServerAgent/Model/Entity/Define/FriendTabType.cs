namespace GeServerAgent.Model.Entity.Define
{
    public enum FriendTabType
    {
        Search = 0,
        List = 1,
        Waiting = 2,
        Offering = 3,
    }
}
