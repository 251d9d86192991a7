namespace GeServerAgent.Model.Entity.ViewModel.Event
{
    /// <summary>One chapter of an event's story, as the album lists it.</summary>
    public class EventScenarioEntity
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public int ScenarioNumber { get; set; }
        public string ScenarioResourceId { get; set; }
    }
}
