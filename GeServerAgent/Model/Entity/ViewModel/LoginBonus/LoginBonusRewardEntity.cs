using System.Collections.Generic;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace GeServerAgent.Model.Entity.ViewModel.LoginBonus
{
    /// <summary>One day's reward of a login bonus, and the unit who hands it over with what it says.</summary>
    public class LoginBonusRewardEntity
    {
        public int Day { get; set; }
        public long UnitId { get; set; }
        public int VariationNumber { get; set; }
        public string Message1 { get; set; }
        public string Message2 { get; set; }
        public List<BaseItemEntity> RewardItemList { get; set; } = new List<BaseItemEntity>();
    }
}
