namespace GeServerAgent.Model.Entity.ViewModel.Home
{
    /// <summary>The unit the player set to stand on the home screen.</summary>
    public class HomeSettingEntity
    {
        public long UnitId { get; set; }
        public int VariationNumber { get; set; }
    }
}
