using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Area
{
    /// <summary>A zone of an area: its place on the map (in 1/100 world units) and whether it is open.</summary>
    public class AreaZoneEntity
    {
        public long ZoneId { get; set; }
        public long AreaId { get; set; }
        public int ZoneNumber { get; set; }
        public string Name { get; set; }
        public StageDifficulty Difficulty { get; set; }
        public string IconResourceId { get; set; }
        public int PositionX { get; set; }
        public int PositionY { get; set; }
        public bool IsChallengeable { get; set; }
    }
}
