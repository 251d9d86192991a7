/*
 * Six effect kinds with values 0 to 5, one name each.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum BattleMedalEffectType
    {
        Sudden = 0,
        CharDamage = 1,
        BurstDamage = 2,
        PreciousDamage = 3,
        PreciousHeal = 4,
        BuffDebuff = 5,
    }
}
