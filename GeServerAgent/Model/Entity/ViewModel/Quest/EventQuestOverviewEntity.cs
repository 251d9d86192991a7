/*
 * Carries the background, the texts and an optional destination page for an event's introduction;
 * Destination may be null, which leaves no page set.
 */
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Quest
{
    /// <summary>The page that introduces an event's quests.</summary>
    public class EventQuestOverviewEntity
    {
        public long EventId { get; set; }
        public string BackGroundResourceId { get; set; }
        public string OverviewText { get; set; }
        public string EndTimeText { get; set; }
        public DestinationPageType? Destination { get; set; }
    }
}
