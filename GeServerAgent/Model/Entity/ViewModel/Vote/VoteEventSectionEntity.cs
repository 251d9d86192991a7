using System;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Vote
{
    /// <summary>A section of a vote event (units, guardians, accessories, items, songs or mobs).</summary>
    public class VoteEventSectionEntity
    {
        public long Id { get; set; }
        public long VoteEventId { get; set; }
        public string SectionName { get; set; }
        public VoteSectionType SectionType { get; set; }
        public DateTime EndAt { get; set; }
        public string BackgroundResouceId { get; set; }
    }
}
