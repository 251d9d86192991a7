/*
 * Enemy kinds 0 to 6; NORMAL_MAP and Normal share 1, and BIG_BOSS and BigBoss share 3.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum BattleMapEnemyType
    {
        None = 0,
        NORMAL_MAP = 1,
        Normal = 1,
        BOSS_RUSH = 2,
        BIG_BOSS = 3,
        BigBoss = 3,
        REAL_BIG_BOSS = 4,
        Boss = 5,
        RaidBoss = 6,
    }
}
