using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Ability;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Model.Service.Internal;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// The player's accessories (weapons and ornaments) and the accessory master (accessory_id,
    /// name, rarity, attack, defense, hp, activity, accessory_type, attribute, max_plus_value,
    /// ability_id, designation_unit_ids "a;b", description). Player section accessories
    /// (player_accessory_id, accessory_id, plus_value, equipped_unit_id, 0 when unequipped,
    /// quantity, is_lock). Each plus value adds a tenth of the base status.
    /// </summary>
    public partial class AccessoryService
    {
        public static AccessoryService Instance { get; } = new AccessoryService();

        static DataRecord FindMaster(long accessoryId)
        {
            return MasterData.GetRows("accessory").FirstOrDefault(r => r.GetLong("accessory_id") == accessoryId);
        }

        /// <summary>Every accessory the player has, weapons and ornaments, equipped or not.</summary>
        public List<AccessoryEntity> GetAllAccessoryInEntity()
        {
            return PlayerDataService.Instance.GetSection("accessories").Select(MakePlayerAccessory).Where(a => a != null).ToList();
        }

        public List<AccessoryEntity> GetAllWeapon()
        {
            return GetAllAccessoryInEntity().Where(a => a.AccessoryType == AccessoryType.Weapon).ToList();
        }

        /// <summary>The player's ornaments: every accessory but the weapons.</summary>
        public List<AccessoryEntity> GetAllAccessories()
        {
            return GetAllAccessoryInEntity().Where(a => a.AccessoryType != AccessoryType.Weapon).ToList();
        }

        /// <summary>The player's accessories of one master accessory.</summary>
        public List<AccessoryEntity> GetAccessories(long accessoryId)
        {
            return GetAllAccessoryInEntity().Where(a => a.AccessoryId == accessoryId).ToList();
        }

        /// <summary>The player's accessory; with a unit given, only while that unit has it equipped.</summary>
        public AccessoryEntity GetPlayerAccessory(long playerAccessoryId, long? playerUnitId)
        {
            return GetAllAccessoryInEntity().FirstOrDefault(a => a.PlayerAccessoryId.Value == playerAccessoryId && (!playerUnitId.HasValue || a.PlayerUnitId == playerUnitId));
        }

        public int GetAccessoryMaxPlusValue(long accessoryId)
        {
            return FindMaster(accessoryId)?.GetInt("max_plus_value") ?? 0;
        }

        /// <summary>The abilities an accessory of the master gives.</summary>
        public List<AbilityEntity> GetAccessorySpecAbilities(long accessoryId)
        {
            var master = FindMaster(accessoryId);
            return master == null ? new List<AbilityEntity>() : master.GetIds("ability_id").Select(AbilityService.Instance.GetAbility).Where(a => a != null).ToList();
        }

        /// <summary>An accessory of the master at a plus value, not the player's own.</summary>
        public AccessoryEntity MakeAccessory(long accessoryId, int plusValue)
        {
            var master = FindMaster(accessoryId);
            if (master == null)
            {
                return null;
            }
            var accessory = new AccessoryEntity
            {
                AccessoryId = accessoryId,
                AccessoryName = master.GetString("name"),
                Description = master.GetString("description"),
                IconResourceId = accessoryId.ToString(),
                AccessoryType = master.GetEnum<AccessoryType>("accessory_type"),
                Rarity = master.GetEnum<Rarity>("rarity"),
                BattleAttribute = master.Has("attribute") ? master.GetEnum<BattleAttribute>("attribute") : (BattleAttribute?)null,
                MaxPlusValue = master.GetInt("max_plus_value"),
                DesignationUnitIdList = master.GetIds("designation_unit_ids").ToList(),
                UsableAbilities = GetAccessorySpecAbilities(accessoryId),
            };
            SetPlusValue(accessory, plusValue);
            return accessory;
        }

        /// <summary>Sets the plus value and the status it gives: the master's base, a tenth more for each plus.</summary>
        internal static void SetPlusValue(AccessoryEntity accessory, int plusValue)
        {
            var master = FindMaster(accessory.AccessoryId);
            accessory.PlusValue = plusValue;
            accessory.HitPoint = master.GetInt("hp") * (10 + plusValue) / 10;
            accessory.Attack = master.GetInt("attack") * (10 + plusValue) / 10;
            accessory.Defense = master.GetInt("defense") * (10 + plusValue) / 10;
            accessory.Activity = master.GetInt("activity") * (10 + plusValue) / 10;
        }

        AccessoryEntity MakePlayerAccessory(DataRecord row)
        {
            var accessory = MakeAccessory(row.GetLong("accessory_id"), row.GetInt("plus_value"));
            if (accessory != null)
            {
                accessory.PlayerAccessoryId = row.GetLong("player_accessory_id");
                accessory.PlayerUnitId = row.GetLong("equipped_unit_id") != 0 ? row.GetLong("equipped_unit_id") : (long?)null;
                accessory.Quantity = row.Has("quantity") ? row.GetInt("quantity") : 1;
                accessory.IsLock = row.GetBool("is_lock");
                accessory.CreatedAt = row.GetDate("created_at") ?? DateTime.MinValue;
            }
            return accessory;
        }

        /// <summary>
        /// Takes the accessory beforeId off the unit and puts afterId on it, taking afterId off the
        /// unit that had it (equippedUnitId) first; either id may be null.
        /// </summary>
        public async Task EquipAccessory(long playerUnitId, long? beforeId, long? afterId, long? equippedUnitId)
        {
            await ApiClient.Post("accessory/equip", new Dictionary<string, string>
            {
                ["player_unit_id"] = playerUnitId.ToString(),
                ["before_id"] = beforeId?.ToString() ?? string.Empty,
                ["after_id"] = afterId?.ToString() ?? string.Empty,
                ["equipped_unit_id"] = equippedUnitId?.ToString() ?? string.Empty,
            });
        }

        /// <summary>Enhances the accessory with the material accessories (used up).</summary>
        public async Task<EnhanceAccessoryResult> EnhanceAccessory(long playerAccessoryId, long? playerUnitId, List<long> materialPlayerAccessoryIds)
        {
            var before = GetPlayerAccessory(playerAccessoryId, playerUnitId);
            await ApiClient.Post("accessory/enhance", new Dictionary<string, string>
            {
                ["player_accessory_id"] = playerAccessoryId.ToString(),
                ["material_ids"] = string.Join(";", materialPlayerAccessoryIds),
            });
            return new EnhanceAccessoryResult { before = before, after = GetPlayerAccessory(playerAccessoryId, playerUnitId) };
        }
    }
}
