/*
 * Map event kinds with values 0 to 19, one name each except 9.
 */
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
        /// <summary>
        /// Start and START are both 9, and ToString of 9 gives only one of them, so compare values,
        /// not strings.
        /// </summary>
        Start = 9,
        START = 9,
        Scenario = 10,
        MultiUser = 11,
        Treasure = 12,
        GOAL = 13,
        BLOCK = 14,
        Blockade = 15,
        Item = 16,
        Video = 17,
        Event = 18,
        Speak = 19,
    }
}
