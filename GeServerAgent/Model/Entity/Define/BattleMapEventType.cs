namespace GeServerAgent.Model.Entity.Define
{
    public enum BattleMapEventType
    {
        EnemyStrong = 0,
        Status = 1,
        Blessing = 2,
        FeatureMovement = 3,
        LimitFeatureMovement = 4,
        Enemy = 5,
        AutoTrigger = 6,
        SingleUser = 7,
        Battle = 8,
        Start = 9,
        Scenario = 10,
        MultiUser = 11,
        Treasure = 12,
        START = 13,
        GOAL = 14,
        BLOCK = 15,
        Blockade = 16,
        Item = 17,
        Video = 18,
        Event = 19,
        Speak = 20,
    }
}
