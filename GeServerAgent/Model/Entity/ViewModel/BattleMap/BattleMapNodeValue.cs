using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Utility;

namespace GeServerAgent.Model.Entity.ViewModel.BattleMap
{
    /// <summary>A point of a battle map: where it lies and the event at it, which stays on the node once completed.</summary>
    public class BattleMapNodeValue
    {
        private BattleMapEvent mapEvent;

        public BattleMapNodeValue(Int2 position, bool hide)
        {
            Position = position;
            Hide = hide;
        }

        public Int2 Position { get; private set; }
        public bool Hide { get; set; }

        /// <summary>The event still to be done here, or null.</summary>
        public BattleMapEvent Event => mapEvent != null && !mapEvent.IsCompleted ? mapEvent : null;
        /// <summary>The event done here, or null.</summary>
        public BattleMapEvent CompletedEvent => mapEvent != null && mapEvent.IsCompleted ? mapEvent : null;
        public bool HasEvent => Event != null;

        public bool IsEvent(BattleMapEventType eventType) => HasEvent && Event.EventType == eventType;

        public void SetEvent(BattleMapEvent ev)
        {
            mapEvent = ev;
        }
    }
}
