namespace GeServerAgent.Model.Entity.ViewModel.HeadQuarter
{
    /// <summary>An ability a facility level grants.</summary>
    public class HeadQuarterFacilityAbilityEntity
    {
        public long AbilityId { get; set; }
    }
}
