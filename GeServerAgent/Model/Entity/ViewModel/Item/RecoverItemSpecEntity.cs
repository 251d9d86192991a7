using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Item
{
    /// <summary>What a recovery item restores and by how much.</summary>
    public class RecoverItemSpecEntity
    {
        public RecoveryItemType RecoveryItemType { get; set; }
        public int EffectValue { get; set; }
        public BaseItemEntity ItemEntity { get; set; }
    }
}
