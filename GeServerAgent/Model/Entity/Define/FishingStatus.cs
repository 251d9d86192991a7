namespace GeServerAgent.Model.Entity.Define
{
    public enum FishingStatus
    {
        Start = 0,
        Battle = 1,
        Success = 2,
        Failure = 3,
        Wait = 4,
        Finish = 5,
        Discovery = 6,
    }
}
