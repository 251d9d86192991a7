/*
 * Holds the player's purse; TotalGems adds the free and paid gems, so 30 free and 70 paid give
 * 100.
 */
namespace GeServerAgent.Model.Entity.ViewModel.Money
{
    /// <summary>The player's purse: gold, coins and gems.</summary>
    public class MoneyEntity
    {
        public long Gold { get; set; }
        public long GoldCoins { get; set; }
        public long SilverCoins { get; set; }
        public int FreeGems { get; set; }
        public int PaidGems { get; set; }

        public int TotalGems => FreeGems + PaidGems;
    }
}
