using System;
using System.Linq;
using GeServerAgent.Core;
using GeServerAgent.Model.Entity.ViewModel.Money;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// The player's purse, read from the player's core fields: gold, gold_coins, silver_coins,
    /// gems (free) and paid_gems.
    /// </summary>
    public partial class MoneyService
    {
        public static MoneyService Instance { get; } = new MoneyService();

        public MoneyEntity GetMoneyEntity()
        {
            var core = ItemRecords.Core;
            return new MoneyEntity
            {
                Gold = core.GetLong("gold"),
                GoldCoins = core.GetLong("gold_coins"),
                SilverCoins = core.GetLong("silver_coins"),
                FreeGems = core.GetInt("gems"),
                PaidGems = core.GetInt("paid_gems"),
            };
        }

        /// <summary>The gold held after adding gold, which stops at the most a player may hold (game_config "max_gold").</summary>
        public long GetAddedPossessionGold(long gold, long added)
        {
            var max = MasterData.GetRows("game_config").FirstOrDefault(r => r.GetString("key") == "max_gold");
            return max == null ? gold + added : Math.Min(gold + added, max.GetLong("value"));
        }
    }
}
