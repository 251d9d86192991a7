namespace GeServerAgent.Model.Entity.Define
{
    public enum RaidRewardType
    {
        Defeat = 0,
        Find = 1,
        Damage = 2,
        LastAttack = 3,
        FriendBonus = 4,
        PrivateBossReward = 5,
        PrivateAreaReward = 6,
        PublicBossReward = 7,
        PublicAreaReward = 8,
        BATTLE_PERSONAL_REWARD = 9,
        BOSS_PERSONAL_REWARD = 10,
        BATTLE_PUBLIC_REWARD = 11,
        BOSS_STAGE_REWARD = 12,
        Last = 13,
        Discover = 14,
    }
}
