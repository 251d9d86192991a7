namespace GeServerAgent.Model.Service.ApiTask.Unit
{
    /// <summary>What selling a set of units would bring, and what the player is to be warned of before it.</summary>
    public class UnitSales
    {
        public long sellPrice { get; set; }

        /// <summary>Coins of the gold (SSR) and silver (SR) units sold.</summary>
        public int goldCoin { get; set; }
        public int silverCoin { get; set; }

        public bool hasHighRarity { get; set; }
        public bool hasEventUnit { get; set; }
        public bool hasStatusRaisingUnit { get; set; }
    }
}
