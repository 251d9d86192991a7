using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Item
{
    /// <summary>The server's answer to giving a unit a friendship gift.</summary>
    public class UseFriendShipItemResultEntity
    {
        public ItemUsageState ItemUsageState { get; set; }
        /// <summary>How many of the gift were used, which may be fewer than asked for.</summary>
        public int UseItemQuantity { get; set; }
        /// <summary>Gems handed out for the gift; null when none.</summary>
        public int? FreeGems { get; set; }
    }
}
