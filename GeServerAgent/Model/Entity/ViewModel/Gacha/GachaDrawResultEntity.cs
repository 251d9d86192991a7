using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Gacha
{
    /// <summary>The server's answer to a draw.</summary>
    public class GachaDrawResultEntity
    {
        public ItemUsageState ItemUsageState { get; set; }
        public List<GachaResultItemEntity> ResultItems { get; set; } = new List<GachaResultItemEntity>();
        public List<long> NewUnitIds { get; set; } = new List<long>();
        public int GainedRainbowCoin { get; set; }
        /// <summary>0 when the draw gives no extra reward.</summary>
        public long RewardId { get; set; }
    }
}
