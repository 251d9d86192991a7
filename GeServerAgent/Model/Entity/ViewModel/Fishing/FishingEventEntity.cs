/*
 * Holds a fishing event's id, title, banner image and the start and end times that bound its
 * period.
 */
using System;

namespace GeServerAgent.Model.Entity.ViewModel.Fishing
{
    /// <summary>A fishing event and its period.</summary>
    public class FishingEventEntity
    {
        public long EventId { get; set; }
        public string Title { get; set; }
        public string BannerImageResourceId { get; set; }
        public DateTime StartAt { get; set; }
        public DateTime EndAt { get; set; }
    }
}
