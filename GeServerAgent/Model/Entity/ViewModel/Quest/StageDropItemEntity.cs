using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace GeServerAgent.Model.Entity.ViewModel.Quest
{
    /// <summary>An item a stage can drop, and where it drops (a treasure box or a defeated enemy squad).</summary>
    public class StageDropItemEntity
    {
        public StageDropItemType StageDropItemType { get; set; }
        public BaseItemEntity Item { get; set; }
        /// <summary>Set when only spots of this rarity drop the item.</summary>
        public Rarity? Rarity { get; set; }
        public long EnemySquadId { get; set; }
    }
}
