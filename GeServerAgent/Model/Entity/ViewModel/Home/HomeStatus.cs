using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.LoginBonus;
using GeServerAgent.Model.Entity.ViewModel.LoginPopup;
using GeServerAgent.Model.Entity.ViewModel.Raid;

namespace GeServerAgent.Model.Entity.ViewModel.Home
{
    /// <summary>What the home screen reports on entering: notices, login bonuses and popups, raid rewards and friend points earned while away.</summary>
    public class HomeStatus
    {
        public int UnopenedCount { get; set; }
        public int AchievedCommonMissionCount { get; set; }
        public List<PopupImageEntity> PopupImages { get; set; } = new List<PopupImageEntity>();
        public List<LoginBonusEntity> LoginBonuses { get; set; } = new List<LoginBonusEntity>();
        public List<RaidRewardResult> RaidRewardResuls { get; set; } = new List<RaidRewardResult>();
        /// <summary>Friend points earned from players who took the player's squad as a guest, and how many they were.</summary>
        public long ReceivedPoint { get; set; }
        public int GranterCount { get; set; }
        public ItemReceiveState ItemReceiveState { get; set; }
        public bool HasAvailableGachaTicket { get; set; }
        public bool HasGachaItemOnSale { get; set; }
        public bool HasShopItemOnSale { get; set; }
        public bool HasUncheckedFriends { get; set; }
        public bool HasUncheckedFriendRequests { get; set; }
        public bool IsCampaign { get; set; }
        public bool IsUnitEnhanceCampaign { get; set; }
        public bool IsHeldFishingEvent { get; set; }
        /// <summary>The limited-hour products on sale now.</summary>
        public List<long> NHPIdsOnSale { get; set; } = new List<long>();
    }
}
