namespace GeServerAgent.Model.Entity.Define
{
    public enum BattleMapEventActionType
    {
        Working = 0,
        MoveEvent = 1,
        Reached = 2,
        Success = 3,
        Failure = 4,
    }
}
