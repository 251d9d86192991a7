namespace GeServerAgent.Model.Entity.Define
{
    public enum BattleMapEnemyType
    {
        None = 0,
        NORMAL_MAP = 1,
        BOSS_RUSH = 2,
        BIG_BOSS = 3,
        REAL_BIG_BOSS = 4,
        Boss = 5,
        BigBoss = 6,
        RaidBoss = 7,
        Normal = 8,
    }
}
