namespace GeServerAgent.Model.Entity.ViewModel.LimitInfo
{
    /// <summary>How many friends, friend points and units the player may hold.</summary>
    public class LimitInfoEntity
    {
        public int FriendCountLimit { get; set; }
        public long FriendPointLimit { get; set; }
        /// <summary>The units the player may hold: the base count and what purchases added.</summary>
        public int UnitCountLimit { get; set; }
        /// <summary>How far purchases have raised the unit count limit.</summary>
        public int UnitCountLimitByPurchase { get; set; }
        /// <summary>How far purchases may raise the unit count limit at most.</summary>
        public int UnitCountPurchaseLimit { get; set; }
    }
}
