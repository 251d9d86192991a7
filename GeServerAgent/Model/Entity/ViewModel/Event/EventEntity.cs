using System;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Event
{
    /// <summary>An event and its period; a rerun of a regular event carries the year it was first held.</summary>
    public class EventEntity
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public DateTime StartAt { get; set; }
        public DateTime EndAt { get; set; }
        public string BannerResourcePath { get; set; }
        public ReprintRegularYearType? ReprintRegularYearType { get; set; }
    }
}
