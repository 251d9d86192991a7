/*
 * Two status effects, Heal at 0 and Poison at 1; GetLabel names them.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum BattleStatusEffect
    {
        Heal = 0,
        Poison = 1,
    }
}
