using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Item
{
    /// <summary>What a recovery item restores and by how much.</summary>
    public class RecoverItemSpecEntity
    {
        /// <summary>The item (its Id) the spec belongs to.</summary>
        public long SubId { get; set; }
        public RecoveryItemType RecoveryItemType { get; set; }
        public int EffectValue { get; set; }
        public BaseItemEntity ItemEntity { get; set; }
    }
}
