using System.Collections.Generic;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace GeServerAgent.Model.Entity.ViewModel.Quest
{
    /// <summary>The quest of an event, listed by priority with its banner.</summary>
    public class EventQuestEntity
    {
        public long EventQuestId { get; set; }
        public long EventId { get; set; }
        public string Name { get; set; }
        public string BannerResourceId { get; set; }
        public int Priority { get; set; }
        public List<BaseItemEntity> QuestOpenItems { get; set; } = new List<BaseItemEntity>();
    }
}
