using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Expedition
{
    /// <summary>A milestone of expedition points and its reward; milestones chain through NextRewardID.</summary>
    public class ExpeditionPointRewardEntity
    {
        public long ID { get; set; }
        public long NextRewardID { get; set; }
        public long RequiredPoint { get; set; }
        public ItemType ItemType { get; set; }
        public long SubID { get; set; }
        public int Quantity { get; set; }
    }
}
