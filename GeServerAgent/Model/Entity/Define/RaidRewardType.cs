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
        // A raid event's rewards, as the event's reward list names them: a battle event's
        // rewards are those of its areas, a boss event's those of its boss.
        BATTLE_PERSONAL_REWARD = PrivateAreaReward,
        BOSS_PERSONAL_REWARD = PrivateBossReward,
        BATTLE_PUBLIC_REWARD = PublicAreaReward,
        BOSS_STAGE_REWARD = PublicBossReward,
        Last = 13,
        Discover = 14,
    }
}
