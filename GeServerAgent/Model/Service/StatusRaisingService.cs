using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service.ApiTask.StatusRaising;
using GeServerAgent.Model.Service.Internal;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// Raising a unit's status with status raising items (master status_raising_item: item_id,
    /// attribute, status_type, value), each status up to the limit of the unit's rarity
    /// (UnitConfig.GetLimitStatusRaising).
    /// </summary>
    public partial class StatusRaisingService
    {
        public static StatusRaisingService Instance { get; } = new StatusRaisingService();

        /// <summary>The items of the ids, one for each time an id is named.</summary>
        public List<StatusRaisingItemEntity> GetItemList(IEnumerable<long> itemIds)
        {
            return itemIds.Select(MakeItem).Where(i => i != null).ToList();
        }

        /// <summary>The items of an attribute that raise a status, which the player holds.</summary>
        public List<StatusRaisingItemEntity> GetItemsByAttributeAndStatusType(EnhanceItemAttribute attribute, StatusRaisingType statusType)
        {
            return MasterData.GetRows("status_raising_item")
                .Where(r => r.GetEnum<EnhanceItemAttribute>("attribute") == attribute && r.GetEnum<StatusRaisingType>("status_type") == statusType)
                .Select(r => MakeItem(r.GetLong("item_id")))
                .Where(i => i.Having)
                .ToList();
        }

        /// <summary>How far the items would take the status past its limit; 0 or less when they stay within it.</summary>
        public int CalculateLimitOverPoint(UnitEntity unit, IEnumerable<long> itemIds, StatusRaisingType statusType)
        {
            return GetRaised(unit, statusType) + GetItemList(itemIds).Where(i => i.StatusType == statusType).Sum(i => i.Value)
                - UnitConfig.GetLimitStatusRaising(statusType, unit.Rarity);
        }

        /// <summary>Whether the items selected take the status to its limit.</summary>
        public bool IsReachMaxStatusRaising(UnitEntity unit, IEnumerable<long> itemIds, StatusRaisingType statusType)
        {
            return CalculateLimitOverPoint(unit, itemIds, statusType) >= 0;
        }

        /// <summary>Whether the status already stands at its limit.</summary>
        public bool IsMaxStatusRaising(UnitEntity unit, StatusRaisingType statusType)
        {
            return GetRaised(unit, statusType) >= UnitConfig.GetLimitStatusRaising(statusType, unit.Rarity);
        }

        /// <summary>Whether one of the player units has a raised status.</summary>
        public bool existsStatusRaisingUnit(IEnumerable<long> playerUnitIds)
        {
            return playerUnitIds.Select(id => UnitService.Instance.GetUnit(id))
                .Any(u => u != null && u.statusRaising.HitPointPlus + u.statusRaising.AttackPlus + u.statusRaising.DefensePlus + u.statusRaising.ActivityPlus > 0);
        }

        /// <summary>Uses the items on the unit; the answer carries the unit after.</summary>
        public async Task<StatusRaisingResult> DoStatusRaising(UnitEntity unit, List<long> itemIds)
        {
            var data = await ApiClient.Post("unit/status_raising", new Dictionary<string, string>
            {
                ["player_unit_id"] = unit.PlayerUnitId.Value.ToString(),
                ["item_ids"] = string.Join(";", itemIds),
            });
            return new StatusRaisingResult
            {
                before = unit,
                after = UnitService.Instance.GetUnit(unit.PlayerUnitId),
                itemUsageState = (ItemUsageState)Enum.Parse(typeof(ItemUsageState), data.Value<string>("item_usage_state")),
            };
        }

        static int GetRaised(UnitEntity unit, StatusRaisingType statusType)
        {
            switch (statusType)
            {
                case StatusRaisingType.HitPoint:
                case StatusRaisingType.HitPointPlus:
                    return unit.statusRaising.HitPointPlus;
                case StatusRaisingType.Attack:
                case StatusRaisingType.AttackPlus:
                    return unit.statusRaising.AttackPlus;
                case StatusRaisingType.Defense:
                case StatusRaisingType.DefensePlus:
                    return unit.statusRaising.DefensePlus;
                default:
                    return unit.statusRaising.ActivityPlus;
            }
        }

        static StatusRaisingItemEntity MakeItem(long itemId)
        {
            var row = MasterData.GetRows("status_raising_item").FirstOrDefault(r => r.GetLong("item_id") == itemId);
            if (row == null)
            {
                return null;
            }
            var item = new StatusRaisingItemEntity
            {
                StatusType = row.GetEnum<StatusRaisingType>("status_type"),
                Value = row.GetInt("value"),
            };
            EnhanceUnitService.FillItem(item, itemId, ItemType.StatusRaisingItem);
            return item;
        }
    }
}
