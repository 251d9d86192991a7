using System;

namespace GeServerAgent.Model.Entity.ViewModel.Event
{
    /// <summary>A story (an event's or the main one) as the album lists it.</summary>
    public class EventTitleEntity
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string BannerImageResourceId { get; set; }
        public bool IsEvent { get; set; }
        public bool IsPrologue { get; set; }
        public DateTime StartAt { get; set; }
    }
}
