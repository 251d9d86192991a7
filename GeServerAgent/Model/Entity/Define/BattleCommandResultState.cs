/*
 * Five command result states with values 0 to 4, one name each.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum BattleCommandResultState
    {
        Hit = 0,
        Vulnerable = 1,
        Resisted = 2,
        AbsorbedDamage = 3,
        Miss = 4,
    }
}
