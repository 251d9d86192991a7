namespace GeServerAgent.Model.Entity.Define
{
    public enum StatusRaisingType
    {
        HitPoint = 0,
        Attack = 1,
        Defense = 2,
        Activity = 3,
        HP = 4,
        Move = 5,
        HitPointPlus = 6,
        AttackPlus = 7,
        DefensePlus = 8,
        ActivityPlus = 9,
    }
}
