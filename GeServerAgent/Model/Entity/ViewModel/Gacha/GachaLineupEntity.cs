using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace GeServerAgent.Model.Entity.ViewModel.Gacha
{
    /// <summary>One rarity band of a gacha's lineup: its chance and what it can give.</summary>
    public class GachaLineupEntity
    {
        public string RateName { get; set; }
        public Rarity DisplayRarity { get; set; }
        /// <summary>Chance of the band, 0 to 1.</summary>
        public float Probability { get; set; }
        public List<long> UnitIdList { get; set; } = new List<long>();
        public List<long> PickUpUnitIdList { get; set; } = new List<long>();
        public List<BaseItemEntity> ItemEntityList { get; set; } = new List<BaseItemEntity>();
    }
}
