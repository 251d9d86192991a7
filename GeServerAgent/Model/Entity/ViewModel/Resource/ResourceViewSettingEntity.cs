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
        /// <summary>Offset of the unit's SD figure on the unit detail screen.</summary>
        public int SdOffsetX { get; set; }
        public int SdOffsetY { get; set; }
        /// <summary>Offset (in hundredths) and scale (percent, 0 for none) of the emote figure.</summary>
        public int EmoteResourceOffsetX { get; set; }
        public int EmoteResourceOffsetY { get; set; }
        public int EmoteScale { get; set; }
        /// <summary>Scale (percent, 0 for none) of the emote figure in scenarios.</summary>
        public int ScenarioEmoteScale { get; set; }
    }
}
