/*
 * Values 0 to 10, one name each; FLY and DAMAGE are values of their own, not CanFly or DamageA.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum BattleMapBlockadeType
    {
        CanFly = 0,
        CanOpenLock = 1,
        Break = 2,
        DamageA = 3,
        DamageB = 4,
        Rested = 5,
        Locked = 6,
        HasFly = 7,
        HasDamage = 8,
        FLY = 9,
        DAMAGE = 10,
    }
}
