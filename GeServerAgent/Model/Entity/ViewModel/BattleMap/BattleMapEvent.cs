using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.BattleMap
{
    /// <summary>An event at a spot of a battle map (a fight, a treasure, a blockade, a story...) and how far it has gone.</summary>
    public class BattleMapEvent
    {
        public string SpotKey { get; set; }
        public BattleMapEventType EventType { get; set; }
        public BattleMapEventSubType EventSubType { get; set; }
        public string ResourceId { get; set; }
        public string IconResourceId { get; set; }
        public string BalloonResourceId { get; set; }
        public string CompletedResourceId { get; set; }
        /// <summary>How far the squad working at the event has got, 0 to 1.</summary>
        public float WorkingProgress { get; set; }
        public bool IsSuccess { get; set; }
        public bool IsCompleted { get; private set; }

        /// <summary>Ends the event: it is done and fully worked.</summary>
        public void Complete()
        {
            IsCompleted = true;
            WorkingProgress = 1f;
        }
    }
}
