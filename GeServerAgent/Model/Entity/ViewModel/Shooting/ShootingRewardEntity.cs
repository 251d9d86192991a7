using System.Collections.Generic;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace GeServerAgent.Model.Entity.ViewModel.Shooting
{
    /// <summary>A reward of the shooting game and the total score it needs.</summary>
    public class ShootingRewardEntity
    {
        public long rewardId { get; set; }
        public long requireScore { get; set; }
        public List<BaseItemEntity> ItemList { get; set; } = new List<BaseItemEntity>();
    }
}
