namespace GeServerAgent.Model.Entity.ViewModel.Unit
{
    /// <summary>A limit break stage of a unit and the look (variation) it gives.</summary>
    public class UnitUncapEntity
    {
        public long UnitId { get; set; }
        public int UncapCount { get; set; }
        public int VariationNumber { get; set; }
    }
}
