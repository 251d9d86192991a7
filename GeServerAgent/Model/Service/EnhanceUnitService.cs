using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service.Internal;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// Enhancing a unit with other units and enhance items: the experience they give (master
    /// unit_material by rarity; enhance_item: item_id, attribute, exp_value, money, half as much
    /// again for an item of the unit's attribute), the level it reaches (unit_exp) and its cap
    /// (unit_uncap), and the gold it costs.
    /// </summary>
    public partial class EnhanceUnitService
    {
        public static EnhanceUnitService Instance { get; } = new EnhanceUnitService();

        /// <summary>The experience at which a level begins in an experience table.</summary>
        public int GetNecessaryExp(int level, int expTableType)
        {
            var rows = MasterData.GetRows("unit_exp").Where(r => r.GetInt("exp_table_type") == expTableType).ToList();
            var row = rows.FirstOrDefault(r => r.GetInt("level") == level) ?? rows.Where(r => r.GetInt("level") < level).OrderBy(r => r.GetInt("level")).LastOrDefault();
            return row?.GetInt("exp") ?? 0;
        }

        public int GetMaxLevel(UnitEntity unit)
        {
            return GetMaxLevel(unit.Rarity, unit.UncapCount);
        }

        /// <summary>The level cap of a rarity at an uncap count; past the last stage, the last stage's cap.</summary>
        public int GetMaxLevel(Rarity rarity, int uncapCount)
        {
            var row = UnitService.FindUncap(rarity, uncapCount)
                ?? MasterData.GetRows("unit_uncap").Where(r => r.GetEnum<Rarity>("rarity") == rarity).OrderBy(r => r.GetInt("uncap_count")).LastOrDefault();
            return row?.GetInt("max_level") ?? 1;
        }

        /// <summary>The level the unit's experience table gives for the experience, no higher than its cap.</summary>
        public int GetLevel(UnitEntity unit, long exp)
        {
            var level = MasterData.GetRows("unit_exp")
                .Where(r => r.GetInt("exp_table_type") == unit.ExpTableType && r.GetLong("exp") <= exp)
                .Select(r => r.GetInt("level"))
                .DefaultIfEmpty(1)
                .Max();
            return Math.Min(level, GetMaxLevel(unit));
        }

        /// <summary>The experience the materials give the unit.</summary>
        public int GetAcquiredExp(UnitEntity baseUnit, IEnumerable<IEnhanceableEntity> materialUnits, Dictionary<long, int> materialItems)
        {
            var exp = materialUnits.OfType<UnitEntity>().Sum(u => GetMaterialRow(u.Rarity)?.GetInt("exp") ?? 0);
            if (materialItems != null)
            {
                foreach (var item in materialItems)
                {
                    var enhanceItem = MakeEnhanceItem(item.Key);
                    exp += enhanceItem == null ? 0 : GetExpValue(baseUnit, enhanceItem) * item.Value;
                }
            }
            return exp;
        }

        /// <summary>Whether the materials take the unit to its level cap.</summary>
        public bool IsMaxLevel(UnitEntity unit, List<IEnhanceableEntity> materialUnits, Dictionary<long, int> materialItems)
        {
            return GetLevel(unit, unit.Exp + GetAcquiredExp(unit, materialUnits, materialItems)) >= GetMaxLevel(unit);
        }

        /// <summary>How many of the item, on top of the other materials, take the unit to its level cap.</summary>
        public int ToMaxLevelMaterialNum(UnitEntity unit, List<IEnhanceableEntity> materialUnits, Dictionary<long, int> otherItems, EnhanceItemEntity item)
        {
            var needed = GetNecessaryExp(GetMaxLevel(unit), unit.ExpTableType) - unit.Exp - GetAcquiredExp(unit, materialUnits, otherItems);
            var perItem = GetExpValue(unit, item);
            if (needed <= 0 || perItem <= 0)
            {
                return 0;
            }
            return (int)((needed + perItem - 1) / perItem);
        }

        /// <summary>The experience one of the item gives the unit: half as much again when its attribute is the unit's.</summary>
        public int GetExpValue(UnitEntity unit, EnhanceItemEntity item)
        {
            return (int)item.EnhanceItemAttribute == (int)unit.BattleAttribute ? item.ExpValue * 3 / 2 : item.ExpValue;
        }

        /// <summary>The enhance items the player holds.</summary>
        public IEnumerable<EnhanceItemEntity> GetHavingEnhanceItems()
        {
            return MasterData.GetRows("enhance_item").Select(r => MakeEnhanceItem(r.GetLong("item_id"))).Where(i => i != null && i.Having).ToList();
        }

        /// <summary>The enhance items of an attribute that the player holds.</summary>
        public IEnumerable<EnhanceItemEntity> GetEnhanceItems(EnhanceItemAttribute attribute)
        {
            return GetHavingEnhanceItems().Where(i => i.EnhanceItemAttribute == attribute).ToList();
        }

        /// <summary>The gold the materials cost: by rarity for units, the item's money for items.</summary>
        public int GetNecessaryMaterialMoney(List<long> materialPlayerUnitIds, Dictionary<long, int> materialItems)
        {
            var money = materialPlayerUnitIds.Select(id => UnitService.Instance.GetUnit(id)).Where(u => u != null).Sum(u => GetMaterialRow(u.Rarity)?.GetInt("money") ?? 0);
            if (materialItems != null)
            {
                money += materialItems.Sum(item => (MasterData.GetRows("enhance_item").FirstOrDefault(r => r.GetLong("item_id") == item.Key)?.GetInt("money") ?? 0) * item.Value);
            }
            return money;
        }

        /// <summary>Whether a material unit is of SR or higher.</summary>
        public bool ContainsHighRarityCharacter(List<long> materialPlayerUnitIds)
        {
            return materialPlayerUnitIds.Select(id => UnitService.Instance.GetUnit(id)).Any(u => u != null && u.Rarity >= Rarity.SR);
        }

        /// <summary>The chance in percent that an enhance succeeds greatly (doubling as much again), as the server now has it.</summary>
        public async Task<int> GetGreatSuccessPercent()
        {
            var data = await ApiClient.Post("unit/enhance/great_success_percent");
            return data.Value<int>("percent");
        }

        /// <summary>Enhances the unit with the material units (used up) and items; the answer carries the unit after.</summary>
        public async Task<EnhanceResult> EnhanceMaterials(long playerUnitId, List<long> materialPlayerUnitIds, Dictionary<long, int> materialItems)
        {
            var before = UnitService.Instance.GetUnit(playerUnitId);
            var data = await ApiClient.Post("unit/enhance", new Dictionary<string, string>
            {
                ["player_unit_id"] = playerUnitId.ToString(),
                ["material_player_unit_ids"] = string.Join(";", materialPlayerUnitIds),
                ["material_items"] = string.Join(";", (materialItems ?? new Dictionary<long, int>()).Select(i => i.Key + ":" + i.Value)),
            });
            var after = UnitService.Instance.GetUnit(playerUnitId);
            return new EnhanceResult
            {
                before = before,
                after = after,
                isGreatSuccess = data.Value<bool>("is_great_success"),
                unlockFriendshipPointLimit = before.MaxFriendship < after.MaxFriendship,
                itemUsageState = (ItemUsageState)Enum.Parse(typeof(ItemUsageState), data.Value<string>("item_usage_state")),
            };
        }

        static DataRecord GetMaterialRow(Rarity rarity)
        {
            return MasterData.GetRows("unit_material").FirstOrDefault(r => r.GetEnum<Rarity>("rarity") == rarity);
        }

        /// <summary>An enhance item of the master with the quantity the player holds; null when the master lacks it.</summary>
        internal static EnhanceItemEntity MakeEnhanceItem(long itemId)
        {
            var row = MasterData.GetRows("enhance_item").FirstOrDefault(r => r.GetLong("item_id") == itemId);
            if (row == null)
            {
                return null;
            }
            var item = new EnhanceItemEntity
            {
                ExpValue = row.GetInt("exp_value"),
                EnhanceItemAttribute = row.GetEnum<EnhanceItemAttribute>("attribute"),
            };
            FillItem(item, itemId, ItemType.EnhanceItem);
            return item;
        }

        /// <summary>Fills an item from the item master and the quantity the player holds (section items).</summary>
        internal static void FillItem(BaseItemEntity item, long itemId, ItemType itemType)
        {
            var master = MasterData.GetRows("item").FirstOrDefault(r => r.GetLong("item_id") == itemId);
            item.Id = itemId;
            item.ItemType = itemType;
            item.Name = master?.GetString("name");
            item.Description = master?.GetString("description");
            item.ResourceId = itemId.ToString();
            item.Quantity = PlayerDataService.Instance.GetSection("items").Where(r => r.GetLong("item_id") == itemId).Sum(r => r.GetInt("count"));
        }
    }
}
