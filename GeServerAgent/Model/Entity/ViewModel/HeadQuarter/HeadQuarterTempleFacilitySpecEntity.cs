namespace GeServerAgent.Model.Entity.ViewModel.HeadQuarter
{
    /// <summary>A temple's spec at a level: the status bonuses it gives the player's units.</summary>
    public class HeadQuarterTempleFacilitySpecEntity : HeadQuarterFacilitySpecEntity
    {
        public int HpBonus { get; set; }
        public int AttackBonus { get; set; }
        public int DefenceBonus { get; set; }
        public int ActivityBonus { get; set; }
    }
}
