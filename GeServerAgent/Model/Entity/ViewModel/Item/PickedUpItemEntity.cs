using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Item
{
    /// <summary>An item picked up on the battle map, and how it was come by.</summary>
    public class PickedUpItemEntity
    {
        public BattleMapTreasureType AcquisitionType { get; set; }
        public BaseItemEntity ItemEntity { get; set; }
    }
}
