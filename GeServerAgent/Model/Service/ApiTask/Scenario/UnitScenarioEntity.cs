namespace GeServerAgent.Model.Service.ApiTask.Scenario
{
    /// <summary>
    /// An episode of a unit as the server lists it: released once the unit's friendship reaches
    /// Friendship; an adult-edition episode (HasR18) may be prohibited on this client.
    /// </summary>
    public class UnitScenarioEntity
    {
        public long Id { get; set; }
        public string Title { get; set; }
        /// <summary>The scenario the episode plays.</summary>
        public string ResourceId { get; set; }
        /// <summary>The friendship the unit needs for the episode.</summary>
        public int Friendship { get; set; }
        public bool IsReleased { get; set; }
        public bool HasR18 { get; set; }
        public bool IsProhibited { get; set; }
        /// <summary>Released and not yet viewed.</summary>
        public bool IsNew { get; set; }
    }
}
