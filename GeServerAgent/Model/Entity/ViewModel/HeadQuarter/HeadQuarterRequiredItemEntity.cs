using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.HeadQuarter
{
    /// <summary>An item (or money, which has no item id) a construction takes.</summary>
    public class HeadQuarterRequiredItemEntity
    {
        public ItemType ItemType { get; set; }
        public long? ItemId { get; set; }
        public int Count { get; set; }
    }
}
