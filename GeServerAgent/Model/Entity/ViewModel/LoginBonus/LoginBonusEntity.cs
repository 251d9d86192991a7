using System.Collections.Generic;

namespace GeServerAgent.Model.Entity.ViewModel.LoginBonus
{
    /// <summary>A login bonus: its daily rewards and how many days the player has reached (from 1).</summary>
    public class LoginBonusEntity
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public string BackgroundImageResourceId { get; set; }
        public string ImageResourceId { get; set; }
        public int Progress { get; set; }
        /// <summary>How many days the bonus runs (the frames it shows).</summary>
        public int FrameQuantity { get; set; }
        public List<LoginBonusRewardEntity> LoginBonusRewardList { get; set; } = new List<LoginBonusRewardEntity>();
    }
}
