using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace GeServerAgent.Model.Entity.ViewModel.Mission
{
    /// <summary>A panel mission sheet: its missions and the reward for completing them all.</summary>
    public class MissionSheetEntity
    {
        public long MissionSheetId { get; set; }
        public string Name { get; set; }
        public string BannerResourceId { get; set; }
        public string BackResourceId { get; set; }
        public List<long> MissionIds { get; set; } = new List<long>();
        public MissionState State { get; set; }
        public RewardEntity Reward { get; set; }
    }
}
