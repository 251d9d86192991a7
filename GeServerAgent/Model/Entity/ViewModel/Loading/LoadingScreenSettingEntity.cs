namespace GeServerAgent.Model.Entity.ViewModel.Loading
{
    /// <summary>A second loading screen: two units with their words, and a banner.</summary>
    public class LoadingScreenSettingEntity
    {
        public long LeftUnitId { get; set; }
        public string LeftUnitWords { get; set; }
        public long RightUnitId { get; set; }
        public string RightUnitWords { get; set; }
        public string BannerResourceId { get; set; }
    }
}
