namespace GeServerAgent.Model.Entity.ViewModel.BattleMap
{
    /// <summary>An event that plays a story when a squad reaches it.</summary>
    public class BattleMapScenarioEvent : BattleMapEvent
    {
        public string ScenarioResourceId { get; set; }
    }
}
