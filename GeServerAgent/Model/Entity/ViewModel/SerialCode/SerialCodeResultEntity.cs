using System.Collections.Generic;

namespace GeServerAgent.Model.Entity.ViewModel.SerialCode
{
    /// <summary>The server's answer to a serial code, as the server names its fields.</summary>
    public class SerialCodeResultEntity
    {
        /// <summary>A SerialCodeResultStatus value.</summary>
        public int result_status { get; set; }
        public string campaign_name { get; set; }
        public List<RewardItem> reward_items { get; set; } = new List<RewardItem>();
    }
}
