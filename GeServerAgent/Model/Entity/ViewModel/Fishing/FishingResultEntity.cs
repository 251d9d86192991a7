using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleFormation;
using GeServerAgent.Model.Entity.ViewModel.Gacha;

namespace GeServerAgent.Model.Entity.ViewModel.Fishing
{
    /// <summary>What a cast caught: a seafood with its size (1/100 units) and records, or a gacha draw.</summary>
    public class FishingResultEntity
    {
        public ItemUsageState ItemUsageState { get; set; }
        /// <summary>Null when nothing was caught.</summary>
        public ItemType? ItemType { get; set; }
        public long ItemId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ResourceId { get; set; }
        public bool IsNew { get; set; }
        /// <summary>The size of this catch.</summary>
        public int Record { get; set; }
        /// <summary>The smallest and largest sizes the player has caught of it.</summary>
        public int Min { get; set; }
        public int Max { get; set; }
        public bool UpdateMaxSize { get; set; }
        public long AcquisitionScore { get; set; }
        public long TotalScore { get; set; }
        public GachaDrawResultEntity GachaDrawResult { get; set; }
        /// <summary>A formation the cast taught, or null.</summary>
        public BattleFormationEntity NewBattleFormation { get; set; }
    }
}
