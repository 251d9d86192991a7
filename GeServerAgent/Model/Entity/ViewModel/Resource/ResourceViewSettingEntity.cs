namespace GeServerAgent.Model.Entity.ViewModel.Resource
{
    /// <summary>How a unit's or guardian's stand image is placed on the screens, from the master.</summary>
    public class ResourceViewSettingEntity
    {
        public int StandImageOffsetX { get; set; }
        public int StandImageOffsetY { get; set; }
        public int StandImageOffsetX2 { get; set; }
        public int StandImageOffsetY2 { get; set; }
        public int StandImageOffsetX3 { get; set; }
        public int StandImageOffsetY3 { get; set; }
        public int ProfileStandImageScale { get; set; }
    }
}
