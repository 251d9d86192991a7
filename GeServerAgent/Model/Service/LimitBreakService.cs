using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Recipe;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service.Internal;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// Breaking a unit's limit (uncap): each stage of master unit_uncap (rarity, uncap_count)
    /// raises the level cap and the slots, may change the unit's look, and costs gold and items.
    /// A unit breaks its limit once it stands at its level cap.
    /// </summary>
    public partial class LimitBreakService
    {
        public static LimitBreakService Instance { get; } = new LimitBreakService();

        /// <summary>The stage the unit stands at now.</summary>
        public UnitUncapEntity GetCurrentUncapEntity(UnitEntity unit)
        {
            return MakeUncap(unit, unit.UncapCount);
        }

        /// <summary>The next stage, with the gold and items it costs; null when the unit has none left.</summary>
        public UnitUncapEntity GetBreakedUncapEntity(UnitEntity unit)
        {
            return MakeUncap(unit, unit.UncapCount + 1);
        }

        /// <summary>Whether the unit has a stage left to break to.</summary>
        public bool CanDoLimitBreak(UnitEntity unit)
        {
            return GetBreakedUncapEntity(unit) != null;
        }

        /// <summary>Whether the unit stands at its level cap.</summary>
        public bool IsFillLevel(UnitEntity unit)
        {
            return unit.Level >= EnhanceUnitService.Instance.GetMaxLevel(unit);
        }

        /// <summary>Whether the player holds the gold and items the next stage costs.</summary>
        public bool IsEnoughMaterial(UnitEntity unit)
        {
            var next = GetBreakedUncapEntity(unit);
            return next != null
                && PlayerDataService.Instance.Core.GetLong("gold") >= next.Gold
                && next.MaterialList.All(m => m.item.Quantity >= m.requiredQuantity);
        }

        /// <summary>Breaks the unit's limit; false when an item given had run out and nothing was done.</summary>
        public async Task<bool> DoLimitBreak(UnitEntity unit)
        {
            var data = await ApiClient.Post("unit/limit_break", new Dictionary<string, string>
            {
                ["player_unit_id"] = unit.PlayerUnitId.Value.ToString(),
            });
            return (ItemUsageState)Enum.Parse(typeof(ItemUsageState), data.Value<string>("item_usage_state")) != ItemUsageState.Expired;
        }

        static UnitUncapEntity MakeUncap(UnitEntity unit, int uncapCount)
        {
            var row = UnitService.FindUncap(unit.Rarity, uncapCount);
            if (row == null)
            {
                return null;
            }
            var uncap = new UnitUncapEntity
            {
                UnitId = unit.UnitId,
                UncapCount = uncapCount,
                VariationNumber = row.GetInt("variation_number"),
                Gold = row.GetLong("gold"),
            };
            if (row.GetLong("item_id") != 0)
            {
                var item = new BaseItemEntity();
                EnhanceUnitService.FillItem(item, row.GetLong("item_id"), row.GetEnum<ItemType>("item_type", ItemType.SkillMaterial));
                uncap.MaterialList.Add(new RecipeEntity.Material { item = item, requiredQuantity = row.GetInt("item_quantity") });
            }
            return uncap;
        }
    }
}
