namespace GeServerAgent.Model.Service.ApiTask.Scenario
{
    /// <summary>One episode of a unit's own story, as the player sees it.</summary>
    public class UnitScenarioEntity
    {
        public long Id { get; set; }
        public string Title { get; set; }
        /// <summary>The unit's friendship the episode is released at.</summary>
        public int Friendship { get; set; }
        public string ResourceId { get; set; }
        public bool IsReleased { get; set; }
        /// <summary>Released and not yet viewed.</summary>
        public bool IsNew { get; set; }
        /// <summary>The episode has adult content.</summary>
        public bool HasR18 { get; set; }
        /// <summary>The episode has adult content and this is the all-ages edition, so it does not play here.</summary>
        public bool IsProhibited { get; set; }
    }
}
