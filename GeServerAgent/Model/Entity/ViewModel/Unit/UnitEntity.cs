using System;
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Ability;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Model.Entity.ViewModel.BattleMedal;
using GeServerAgent.Security;

namespace GeServerAgent.Model.Entity.ViewModel.Unit
{
    /// <summary>
    /// A unit as the game shows it: the player's own unit, a friend's or a guest's, filled from the
    /// server's answer and the unit master.
    /// </summary>
    public class UnitEntity : IEnhanceableEntity
    {
        /// <summary>The highest burst medal level and slot count a unit reaches.</summary>
        public const int MaxBurstMedalLevel = 5;

        /// <summary>Growth that status raising items have added to the unit.</summary>
        public class StatusRaisingEntity
        {
            public SecretInt HitPointPlus { get; set; } = 0;
            public SecretInt AttackPlus { get; set; } = 0;
            public SecretInt DefensePlus { get; set; } = 0;
            public SecretInt ActivityPlus { get; set; } = 0;
        }

        public SecretLong UnitId { get; set; } = 0;
        public SecretLong PlayerUnitId { get; set; } = 0;
        public long? PlayerId { get; set; }
        public UnitConfig.UnitOwner Owner { get; set; }
        public string UnitName { get; set; }
        public Rarity Rarity { get; set; }
        public BattleAttribute BattleAttribute { get; set; }
        public UnitActivityType GoodActivityType { get; set; }
        public BattleMedalType GoodMedalType { get; set; }
        public UnitGiftItemType FavoliteGiftItemType { get; set; }
        public int ExpTableType { get; set; }
        public int VariationNumber { get; set; }
        public bool IsTwoForOne { get; set; }

        public SecretInt Level { get; set; } = 0;
        public int MaxLevel { get; set; }
        public SecretLong Exp { get; set; } = 0;
        /// <summary>Experience at which the current level began.</summary>
        public long CurrentLevelInitialExp { get; set; }
        /// <summary>Experience at which the next level begins.</summary>
        public long NextLevelInitialExp { get; set; }
        public SecretInt UncapCount { get; set; } = 0;
        public SecretInt SlotCount { get; set; } = 0;
        public SecretInt BurstMedalLevel { get; set; } = 0;
        public int Friendship { get; set; }
        public int MaxFriendship { get; set; }

        public SecretInt HitPoint { get; set; } = 0;
        public SecretInt Attack { get; set; } = 0;
        public SecretInt Defense { get; set; } = 0;
        public SecretInt Activity { get; set; } = 0;
        public StatusRaisingEntity statusRaising { get; set; } = new StatusRaisingEntity();
        public UnitPlusValueEntity PlusValue { get; set; } = new UnitPlusValueEntity();

        public bool IsLock { get; set; }
        public bool IsUnevolutionSDDisplay { get; set; }
        public bool existExpeditionForUnit { get; set; }
        public bool isExpeditionForPlayerUnit { get; set; }

        public DateTime CreatedAt { get; set; }
        public DateTime? StartAt { get; set; }
        public DateTime? EndAt { get; set; }

        public List<AccessoryEntity> Accessories { get; set; } = new List<AccessoryEntity>();
        public List<AbilityEntity> UsableAbilities { get; set; } = new List<AbilityEntity>();
        public List<MedalEntity> UsableSkillMedals { get; set; } = new List<MedalEntity>();
        /// <summary>Treasures the unit can open or gather on the battle map.</summary>
        public List<BattleMapTreasureType> TreasureAbilities { get; set; } = new List<BattleMapTreasureType>();
        /// <summary>Blockades the unit can pass on the battle map.</summary>
        public List<BattleMapBlockadeType> BlockadeAbilities { get; set; } = new List<BattleMapBlockadeType>();

        /// <summary>A unit of the player's own box, not a friend's or a guest's.</summary>
        public bool IsPlayerOwnUnit => Owner == UnitConfig.UnitOwner.Own && PlayerUnitId.Value != 0;

        public bool IsBurstLevelMax => BurstMedalLevel >= MaxBurstMedalLevel;

        /// <summary>Friendship as a percentage of the unit's friendship limit.</summary>
        public int FriendshipPercent => MaxFriendship <= 0 ? 0 : (int)((long)Friendship * 100 / MaxFriendship);

        /// <summary>The key an icon of this unit is kept under: the player unit, else the unit.</summary>
        public string PrimaryKey => GetPrimaryKey();

        public string GetPrimaryKey()
        {
            return PlayerUnitId.Value != 0 ? $"{PlayerUnitId.Value}" : $"unit_{UnitId.Value}";
        }

        public bool IsMaxLevel() => Level >= MaxLevel;

        /// <summary>How far the unit has come from its level to the next, 0 to 1; 1 at the level cap.</summary>
        public float ExpToNextLevelRate
        {
            get
            {
                if (IsMaxLevel() || NextLevelInitialExp <= CurrentLevelInitialExp) return 1f;
                var rate = (float)(Exp - CurrentLevelInitialExp) / (NextLevelInitialExp - CurrentLevelInitialExp);
                return Math.Clamp(rate, 0f, 1f);
            }
        }

        /// <summary>The sum of the four status values.</summary>
        public SecretInt TotalPower() => HitPoint + Attack + Defense + Activity;

        public int GetHitPointBaseParameter() => HitPoint - statusRaising.HitPointPlus;

        public int GetAttackBaseParameter() => Attack - statusRaising.AttackPlus;

        public int GetDefenseBaseParameter() => Defense - statusRaising.DefensePlus;

        public int GetActivityBaseParameter() => Activity - statusRaising.ActivityPlus;

        /// <summary>Every status has been raised as far as the unit's rarity allows.</summary>
        public bool IsStatusRaisingAllMax()
        {
            return statusRaising.HitPointPlus >= UnitConfig.GetLimitStatusRaising(StatusRaisingType.HitPoint, Rarity)
                && statusRaising.AttackPlus >= UnitConfig.GetLimitStatusRaising(StatusRaisingType.Attack, Rarity)
                && statusRaising.DefensePlus >= UnitConfig.GetLimitStatusRaising(StatusRaisingType.Defense, Rarity)
                && statusRaising.ActivityPlus >= UnitConfig.GetLimitStatusRaising(StatusRaisingType.Activity, Rarity);
        }

        public bool HasTreasureAbility(BattleMapTreasureType type) => TreasureAbilities.Contains(type);

        public bool HasBlockadeAbility(BattleMapBlockadeType type) => BlockadeAbilities.Contains(type);

        /// <summary>The weapon the unit has equipped (none or one).</summary>
        public List<AccessoryEntity> getWeaponList()
        {
            return Accessories.Where(accessory => accessory.AccessoryType == AccessoryType.Weapon).ToList();
        }

        /// <summary>The ornaments the unit has equipped, every accessory but the weapon.</summary>
        public List<AccessoryEntity> getOrnamentList()
        {
            return Accessories.Where(accessory => accessory.AccessoryType != AccessoryType.Weapon).ToList();
        }

        public long GetId() => PlayerUnitId.Value;

        public string GetName() => UnitName;
    }
}
