namespace GeServerAgent.Model.Entity.ViewModel.Unit
{
    /// <summary>
    /// Status a unit gains on top of its own (from facilities, friendship and equipment); the
    /// parts add up with <see cref="Add(UnitPlusValueEntity)"/>.
    /// </summary>
    public class UnitPlusValueEntity
    {
        public int HitPointPlus { get; set; }
        public int AttackPlus { get; set; }
        public int DefensePlus { get; set; }
        public int ActivityPlus { get; set; }

        public void Add(UnitPlusValueEntity other)
        {
            if (other == null) return;
            Add(other.HitPointPlus, other.AttackPlus, other.DefensePlus, other.ActivityPlus);
        }

        public void Add(int hitPoint, int attack, int defense, int activity)
        {
            HitPointPlus += hitPoint;
            AttackPlus += attack;
            DefensePlus += defense;
            ActivityPlus += activity;
        }
    }
}
