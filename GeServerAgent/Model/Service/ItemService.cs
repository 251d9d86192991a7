using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Ability;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// The player's items, read from the item master ("item": item_id, name, item_type,
    /// description, resource_id, rarity, start_at, end_at, hide_in_office, gift_type, value) and
    /// the player's "items" section (item_id, count, created_at, updated_at). Item ids are unique
    /// across the master; the currencies have no id (0) and are held in the player's core fields.
    /// Units, guardians and accessories are named from their own masters.
    /// </summary>
    public partial class ItemService
    {
        public static ItemService Instance { get; } = new ItemService();

        /// <summary>The core field that holds each currency.</summary>
        static readonly Dictionary<ItemType, string[]> CurrencyFields = new Dictionary<ItemType, string[]>
        {
            { ItemType.Gold, new[] { "gold" } },
            { ItemType.MONEY, new[] { "gold" } },
            { ItemType.FreeGem, new[] { "gems" } },
            { ItemType.Paid, new[] { "paid_gems" } },
            { ItemType.Paymantcoin, new[] { "paid_gems" } },
            { ItemType.Gem, new[] { "gems", "paid_gems" } },
            { ItemType.FriendPoint, new[] { "friend_point" } },
            { ItemType.RainbowCoin, new[] { "rainbow_coins" } },
        };

        /// <summary>An item as the master names it, carrying the quantity given (not the player's; an item's quantity is an int).</summary>
        public BaseItemEntity GetMasterItem(ItemType itemType, long? subId, long quantity = 0)
        {
            var entity = MakeEntity(itemType, subId ?? 0);
            if (entity != null)
            {
                entity.Quantity = (int)quantity;
            }
            return entity;
        }

        /// <summary>The player's copy of an item (quantity 0 when not held); null when the master has no such item.</summary>
        public BaseItemEntity GetItem(ItemType itemType, long id, int? plusValue = null)
        {
            var entity = MakeEntity(itemType, id);
            if (entity == null)
            {
                return null;
            }
            entity.PlusValue = plusValue ?? 0;
            entity.Quantity = GetHeldQuantity(itemType, id, plusValue);
            var held = ItemRecords.Section("items").FirstOrDefault(r => r.GetLong("item_id") == id && id != 0);
            if (held != null)
            {
                entity.CreatedAt = held.GetTime("created_at");
                entity.UpdatedAt = held.GetTime("updated_at") ?? entity.CreatedAt ?? default(DateTime);
            }
            return entity;
        }

        /// <summary>The player's copies of every item of a type.</summary>
        public List<BaseItemEntity> GetAllItems(ItemType itemType)
        {
            if (CurrencyFields.ContainsKey(itemType))
            {
                return new List<BaseItemEntity> { GetItem(itemType, 0) };
            }
            return ItemMasters().Where(r => r.GetEnum<ItemType>("item_type") == itemType)
                .Select(r => GetItem(itemType, r.GetLong("item_id")))
                .ToList();
        }

        /// <summary>
        /// How many the player holds and may spend. For an accessory or a guardian that is the copies
        /// not equipped (of the plus value given); for another item, its count.
        /// </summary>
        public int GetFreeQuantity(ItemType itemType, long id, int plusValue)
        {
            switch (itemType)
            {
                case ItemType.Accessory:
                    return ItemRecords.Section("accessories").Count(r => r.GetLong("accessory_id") == id && r.GetInt("plus_value") == plusValue && r.GetLong("equipped_unit_id") == 0);
                case ItemType.Guardian:
                    return ItemRecords.Section("guardians").Count(r => r.GetLong("guardian_id") == id && r.GetLong("equipped_unit_id") == 0);
                default:
                    return GetHeldQuantity(itemType, id, null);
            }
        }

        /// <summary>The tabs of the item screen (master "item_category": item_category_id, name, item_types).</summary>
        public List<ItemCategoryEntity> GetItemCategories()
        {
            return MasterData.GetRows("item_category").Select(r => new ItemCategoryEntity
            {
                Id = r.GetLong("item_category_id"),
                Name = r.GetString("name"),
                ItemTypeList = r.GetList("item_types").Select(t => (ItemType)Enum.Parse(typeof(ItemType), t)).ToList(),
            }).ToList();
        }

        /// <summary>The player's copies of the items of the types a tab lists, those kept out of the office left out.</summary>
        public List<BaseItemEntity> GetItemsByCategory(List<ItemType> itemTypeList, int categoryId)
        {
            return itemTypeList.SelectMany(GetAllItems).Where(i => i != null && !i.IsHideInOffice).ToList();
        }

        /// <summary>A reward (master "reward": reward_id, label, resource_id, item_type, item_id, quantity; one row per item); null when there is none.</summary>
        public RewardEntity GetReward(long? rewardId)
        {
            var rows = MasterData.GetRows("reward").Where(r => r.GetLong("reward_id") == rewardId).ToList();
            if (rows.Count == 0)
            {
                return null;
            }
            return new RewardEntity
            {
                RewardId = rewardId.Value,
                Label = rows[0].GetString("label"),
                ResourceId = rows[0].GetString("resource_id"),
                Items = rows.Select(r => GetMasterItem(r.GetEnum<ItemType>("item_type"), r.GetLong("item_id"), r.GetInt("quantity"))).Where(i => i != null).ToList(),
            };
        }

        /// <summary>What each recovery item restores (master "recover_item_spec": recover_item_spec_id, item_id, recovery_item_type, effect_value).</summary>
        public List<RecoverItemSpecEntity> GetAllRecoverItems()
        {
            return MakeRecoverItemSpecs(MasterData.GetRows("recover_item_spec"));
        }

        public List<RecoverItemSpecEntity> GetAllRecoverItemsOrderedSpecId()
        {
            return MakeRecoverItemSpecs(MasterData.GetRows("recover_item_spec").OrderBy(r => r.GetLong("recover_item_spec_id")));
        }

        /// <summary>The gifts that raise a unit's friendship: items whose master names a gift_type.</summary>
        public List<FriendshipItemEntity> GetAllFriendshipItems()
        {
            return ItemMasters().Where(r => r.Has("gift_type")).Select(r =>
            {
                var item = GetItem(r.GetEnum<ItemType>("item_type"), r.GetLong("item_id"));
                return new FriendshipItemEntity
                {
                    Id = item.Id,
                    ItemType = item.ItemType,
                    Name = item.Name,
                    Description = item.Description,
                    ResourceId = item.ResourceId,
                    Quantity = item.Quantity,
                    Rarity = item.Rarity,
                    CreatedAt = item.CreatedAt,
                    UpdatedAt = item.UpdatedAt,
                    StartAt = item.StartAt,
                    EndAt = item.EndAt,
                    GiftItemType = r.GetEnum<UnitGiftItemType>("gift_type"),
                    Value = r.GetInt("value"),
                };
            }).ToList();
        }

        /// <summary>The dishes (master "meal": meal_spec_id, item_id, ability_id, ability_name, ability_description), with the player's counts.</summary>
        public List<MealEntity> GetAllMeals()
        {
            return MasterData.GetRows("meal").Select(r => r.GetLong("item_id")).Distinct()
                .Select(id => MakeMeal(id)).Where(m => m != null).ToList();
        }

        /// <summary>The dish the player took along last time (core field last_meal_item_id); null when none.</summary>
        public MealEntity GetLastMeal()
        {
            var id = ItemRecords.Core.GetLong("last_meal_item_id");
            return id == 0 ? null : MakeMeal(id);
        }

        /// <summary>A meal of the item chosen, with the player's current count of it.</summary>
        public MealEntity MakeMeal(BaseItemEntity item)
        {
            return MakeMeal(item.Id);
        }

        public MealEntity GetMealMasterBySpecId(long specId)
        {
            var row = MasterData.GetRows("meal").FirstOrDefault(r => r.GetLong("meal_spec_id") == specId);
            return row == null ? null : MakeMeal(row.GetLong("item_id"));
        }

        /// <summary>The abilities a dish gives.</summary>
        public List<AbilityEntity> GetMealSpecAbilities(ItemType itemType, long itemId)
        {
            return MasterData.GetRows("meal").Where(r => r.GetLong("item_id") == itemId && r.Has("ability_id")).Select(r => new AbilityEntity
            {
                AbilityId = r.GetLong("ability_id"),
                Name = r.GetString("ability_name"),
                Description = r.GetString("ability_description"),
            }).ToList();
        }

        /// <summary>Uses count of a recovery item ("item/use_recovery"); the server answers whether it could be used.</summary>
        public async Task<ItemUsageState> UseRecoveryItem(ItemType itemType, long itemId, int count)
        {
            var data = await ApiClient.Post("item/use_recovery", new Dictionary<string, string>
            {
                { "item_type", itemType.ToString() },
                { "item_id", itemId.ToString() },
                { "count", count.ToString() },
            });
            return (ItemUsageState)data.Value<int>("item_usage_state");
        }

        /// <summary>Recovers stamina count times with gems ("item/recover_stamina_by_gem").</summary>
        public async Task<ItemUsageState> RecoverStaminaByGem(int count)
        {
            var data = await ApiClient.Post("item/recover_stamina_by_gem", new Dictionary<string, string>
            {
                { "count", count.ToString() },
            });
            return (ItemUsageState)data.Value<int>("item_usage_state");
        }

        List<RecoverItemSpecEntity> MakeRecoverItemSpecs(IEnumerable<DataRecord> rows)
        {
            return rows.Select(r => new RecoverItemSpecEntity
            {
                SubId = r.GetLong("item_id"),
                RecoveryItemType = r.GetEnum<RecoveryItemType>("recovery_item_type"),
                EffectValue = r.GetInt("effect_value"),
                ItemEntity = GetItem(ItemType.Recovery, r.GetLong("item_id")),
            }).Where(s => s.ItemEntity != null).ToList();
        }

        MealEntity MakeMeal(long itemId)
        {
            var master = FindItemMaster(itemId);
            return master == null ? null : new MealEntity { Item = GetItem(master.GetEnum<ItemType>("item_type"), itemId) };
        }

        int GetHeldQuantity(ItemType itemType, long id, int? plusValue)
        {
            string[] fields;
            if (CurrencyFields.TryGetValue(itemType, out fields))
            {
                return (int)Math.Min(int.MaxValue, fields.Sum(f => ItemRecords.Core.GetLong(f)));
            }
            switch (itemType)
            {
                case ItemType.Accessory:
                    return ItemRecords.Section("accessories").Count(r => r.GetLong("accessory_id") == id && (!plusValue.HasValue || r.GetInt("plus_value") == plusValue.Value));
                case ItemType.Guardian:
                    return ItemRecords.Section("guardians").Count(r => r.GetLong("guardian_id") == id);
                case ItemType.Unit:
                    return ItemRecords.Section("units").Count(r => r.GetLong("unit_id") == id);
                default:
                    return ItemRecords.Section("items").Where(r => r.GetLong("item_id") == id).Sum(r => r.GetInt("count"));
            }
        }

        static IReadOnlyList<DataRecord> ItemMasters()
        {
            return MasterData.GetRows("item");
        }

        static DataRecord FindItemMaster(long id)
        {
            return ItemMasters().FirstOrDefault(r => r.GetLong("item_id") == id);
        }

        /// <summary>
        /// The entity of an item of the master, quantity not set. A currency is found by its type;
        /// another item by its id, whichever type the caller names it by (a dish is asked for as a
        /// Dish, CookingFood or Item).
        /// </summary>
        static BaseItemEntity MakeEntity(ItemType itemType, long id)
        {
            switch (itemType)
            {
                case ItemType.Unit:
                    return FromOwnMaster("unit", "unit_id", itemType, id);
                case ItemType.Guardian:
                case ItemType.GuestGuardian:
                    return FromOwnMaster("guardian", "guardian_id", itemType, id);
                case ItemType.Accessory:
                    return FromOwnMaster("accessory", "accessory_id", itemType, id);
            }
            var row = CurrencyFields.ContainsKey(itemType) || id == 0
                ? ItemMasters().FirstOrDefault(r => r.GetLong("item_id") == id && r.GetEnum<ItemType>("item_type") == itemType)
                : FindItemMaster(id);
            if (row == null)
            {
                return null;
            }
            return new BaseItemEntity
            {
                Id = id,
                ItemType = row.GetEnum<ItemType>("item_type"),
                Name = row.GetString("name"),
                Description = row.GetString("description"),
                ResourceId = row.GetString("resource_id"),
                Rarity = row.GetNullableEnum<Rarity>("rarity"),
                IsHideInOffice = row.GetBool("hide_in_office"),
                StartAt = row.GetTime("start_at"),
                EndAt = row.GetTime("end_at"),
            };
        }

        static BaseItemEntity FromOwnMaster(string master, string idField, ItemType itemType, long id)
        {
            var row = MasterData.GetRows(master).FirstOrDefault(r => r.GetLong(idField) == id);
            return row == null ? null : new BaseItemEntity
            {
                Id = id,
                ItemType = itemType,
                Name = row.GetString("name"),
                Description = row.GetString("description"),
                ResourceId = row.Has("resource_id") ? row.GetString("resource_id") : id.ToString(),
                Rarity = row.GetNullableEnum<Rarity>("rarity"),
            };
        }
    }
}
