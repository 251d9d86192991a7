using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace GeServerAgent.Model.Entity.ViewModel.BattleMap
{
    /// <summary>What the squads have picked up on the map so far: gold, items and treasure boxes.</summary>
    public class BattleMapAcquiredItems
    {
        public long GoldQuantity { get; set; }
        public List<BaseItemEntity> ItemList { get; set; } = new List<BaseItemEntity>();
        public List<AcquiredTreasure> Treasures { get; set; } = new List<AcquiredTreasure>();

        /// <summary>How many boxes of the kind and rarity were picked up.</summary>
        public int GetTreasureCount(BattleMapTreasureType treasureType, BattleMapTreasureRarityType rarity) =>
            Treasures.Where(t => t.TreasureType == treasureType && t.Rarity == rarity).Sum(t => t.Count);

        /// <summary>A number of treasure boxes of one kind and rarity.</summary>
        public class AcquiredTreasure
        {
            public BattleMapTreasureType TreasureType { get; set; }
            public BattleMapTreasureRarityType Rarity { get; set; }
            public int Count { get; set; }
        }
    }
}
