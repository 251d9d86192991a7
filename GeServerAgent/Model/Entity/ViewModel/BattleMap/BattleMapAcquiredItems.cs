using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace GeServerAgent.Model.Entity.ViewModel.BattleMap
{
    /// <summary>What the squads have picked up on the map so far: gold, items and treasure boxes.</summary>
    public class BattleMapAcquiredItems
    {
        public int GoldQuantity { get; set; }
        public List<AcquiredItem> ItemList { get; set; } = new List<AcquiredItem>();
        public List<AcquiredTreasure> Treasures { get; set; } = new List<AcquiredTreasure>();

        /// <summary>How many boxes of the kind and rarity were picked up.</summary>
        public int GetTreasureCount(BattleMapTreasureType treasureType, BattleMapTreasureRarityType rarity) =>
            Treasures.Where(t => t.TreasureType == treasureType && t.Rarity == rarity).Sum(t => t.Count);

        /// <summary>How many boxes of the kind were picked up (every kind for All).</summary>
        public int GetTreasureCount(BattleMapTreasureType treasureType) =>
            Treasures.Where(t => treasureType == BattleMapTreasureType.All || t.TreasureType == treasureType).Sum(t => t.Count);

        /// <summary>An item picked up, and the kind of treasure it came from.</summary>
        public class AcquiredItem
        {
            public BaseItemEntity Entity { get; set; }
            public BattleMapTreasureType Treasure { get; set; }
        }

        /// <summary>A number of treasure boxes of one kind and rarity.</summary>
        public class AcquiredTreasure
        {
            public BattleMapTreasureType TreasureType { get; set; }
            public BattleMapTreasureRarityType Rarity { get; set; }
            public int Count { get; set; }
        }
    }
}
