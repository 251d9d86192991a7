using System;

namespace GeServerAgent.Model.Entity.ViewModel.Vote
{
    /// <summary>A vote event: its period, when results are shown and when the interim ranking is masked.</summary>
    public class VoteEventEntity
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string IconResourceId { get; set; }
        public string BackgroundResourceId { get; set; }
        public DateTime StartAt { get; set; }
        public DateTime EndAt { get; set; }
        public DateTime DisplayStartAt { get; set; }
        public DateTime MaskStartAt { get; set; }
        public DateTime MaskEndAt { get; set; }
    }
}
