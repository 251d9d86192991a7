using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Expedition
{
    /// <summary>An item an expedition brought back; a bonus comes from a good result.</summary>
    public class ExpeditionResultItemEntity
    {
        public ItemType ItemType { get; set; }
        public long SubID { get; set; }
        public int Quantity { get; set; }
        public bool IsBonus { get; set; }
    }
}
