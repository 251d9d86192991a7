/*
 * Status kinds 0 to 3, with HP and Move as aliases; each Plus kind is its base value plus 4, so
 * AttackPlus is 1 + 4 = 5.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum StatusRaisingType
    {
        HitPoint = 0,
        HP = 0,
        Attack = 1,
        Defense = 2,
        Activity = 3,
        Move = 3,
        HitPointPlus = 4,
        AttackPlus = 5,
        DefensePlus = 6,
        ActivityPlus = 7,
    }
}
