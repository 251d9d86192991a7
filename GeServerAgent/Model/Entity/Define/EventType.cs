namespace GeServerAgent.Model.Entity.Define
{
    /// <summary>What an event is held around: a gacha with its quests, a raid or a vote.</summary>
    public enum EventType
    {
        Gacha = 0,
        Raid = 1,
        Vote = 2,
    }
}
