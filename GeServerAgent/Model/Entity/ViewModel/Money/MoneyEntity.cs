namespace GeServerAgent.Model.Entity.ViewModel.Money
{
    /// <summary>The player's purse: gold, coins and gems.</summary>
    public class MoneyEntity
    {
        public long Gold { get; set; }
        public long GoldCoins { get; set; }
        public long SilverCoins { get; set; }
        public long FreeGems { get; set; }
        public long PaidGems { get; set; }

        public long TotalGems => FreeGems + PaidGems;
    }
}
