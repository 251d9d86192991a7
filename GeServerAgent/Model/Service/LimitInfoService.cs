/*
 * Builds the player's limits from master game_config values plus the unit slots bought, as kept in
 * the player's core data, and turns an expansion_item master row into an entity. LimitInfo builds
 * a new entity on each read, so it reflects current data. GetConfig supplies each configured
 * value.
 */
using System.Linq;
using GeServerAgent.Core;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.LimitInfo;
using GeServerAgent.Model.Service.Internal;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// The player's limits: master "game_config" keys friend_count_limit, friend_point_limit,
    /// unit_count_limit (before purchases) and unit_count_purchase_limit; the player's core field
    /// unit_count_limit_by_purchase. Expansion items: master "expansion_item"
    /// (expansion_item_id, expansion_type, expansion_value, resource_id).
    /// </summary>
    public partial class LimitInfoService
    {
        public static LimitInfoService Instance { get; } = new LimitInfoService();

        public LimitInfoEntity LimitInfo
        {
            get
            {
                // Purchased slots appear twice: added onto the base unit cap and also reported
                // alone. Example: unit_count_limit 100 and byPurchase 20 give UnitCountLimit 120
                // and UnitCountLimitByPurchase 20.
                var byPurchase = PlayerDataService.Instance.Core.GetInt("unit_count_limit_by_purchase");
                return new LimitInfoEntity
                {
                    FriendCountLimit = (int)GetConfig("friend_count_limit"),
                    FriendPointLimit = GetConfig("friend_point_limit"),
                    UnitCountLimit = (int)GetConfig("unit_count_limit") + byPurchase,
                    UnitCountLimitByPurchase = byPurchase,
                    UnitCountPurchaseLimit = (int)GetConfig("unit_count_purchase_limit"),
                };
            }
        }

        /// <summary>The expansion item of that id; null when the master has none.</summary>
        public ExpansionItemEntity GetExpansionItem(long expansionItemId)
        {
            var row = MasterData.GetRows("expansion_item").FirstOrDefault(r => r.GetLong("expansion_item_id") == expansionItemId);
            if (row == null)
            {
                return null;
            }
            // Enum.Parse matches expansion_type by member name and throws when the text names no
            // ExpansionType member.
            return new ExpansionItemEntity
            {
                ExpansionItemId = expansionItemId,
                ExpansionType = (ExpansionType)System.Enum.Parse(typeof(ExpansionType), row.GetString("expansion_type")),
                ExpansionValue = row.GetInt("expansion_value"),
                ResourceId = row.GetString("resource_id"),
            };
        }

        static long GetConfig(string key)
        {
            // Every call scans all game_config rows, so one LimitInfo read performs four scans.
            var row = MasterData.GetRows("game_config").FirstOrDefault(r => r.GetString("key") == key);
            // A key absent from the master yields 0 instead of an error, so a missing limit reads
            // as zero.
            return row?.GetLong("value") ?? 0;
        }
    }
}
