using System;
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Ability;
using GeServerAgent.Security;

namespace GeServerAgent.Model.Entity.ViewModel.Accessory
{
    /// <summary>
    /// An accessory (weapon or ornament) of the player's box or of the master, filled from the
    /// server's answer and the accessory master. Unequipped copies may stack (Quantity).
    /// </summary>
    public class AccessoryEntity : IEnhanceableEntity
    {
        public SecretLong AccessoryId { get; set; } = 0;
        public SecretLong PlayerAccessoryId { get; set; } = 0;
        /// <summary>The player unit that has it equipped; null while unequipped.</summary>
        public long? PlayerUnitId { get; set; }
        public string AccessoryName { get; set; }
        public string Description { get; set; }
        public string IconResourceId { get; set; }
        public AccessoryType AccessoryType { get; set; }
        public Rarity Rarity { get; set; }
        public BattleAttribute? BattleAttribute { get; set; }
        public SecretInt Quantity { get; set; } = 1;
        public SecretInt PlusValue { get; set; } = 0;
        public int MaxPlusValue { get; set; }
        public SecretInt HitPoint { get; set; } = 0;
        public SecretInt Attack { get; set; } = 0;
        public SecretInt Defense { get; set; } = 0;
        public SecretInt Activity { get; set; } = 0;
        public bool IsLock { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>Units that alone may equip it; empty when any unit may.</summary>
        public List<long> DesignationUnitIdList { get; set; } = new List<long>();
        public List<AbilityEntity> UsableAbilities { get; set; } = new List<AbilityEntity>();

        /// <summary>The sum of the four status values.</summary>
        public int TotalPower => HitPoint + Attack + Defense + Activity;

        public bool IsEquipped() => PlayerUnitId.HasValue;

        public bool IsMaxPlusValue() => PlusValue >= MaxPlusValue;

        public bool hasDesignationUnitId() => DesignationUnitIdList != null && DesignationUnitIdList.Any();

        public bool canEquip(long unitId) => !hasDesignationUnitId() || DesignationUnitIdList.Contains(unitId);

        /// <summary>The player's accessory, else the master accessory at its plus value.</summary>
        public string GetPrimaryKey()
        {
            return PlayerAccessoryId.Value != 0 ? $"{PlayerAccessoryId.Value}" : $"accessory_{AccessoryId}_{PlusValue.Value}";
        }

        public AccessoryEntity DeepClone()
        {
            var clone = (AccessoryEntity)MemberwiseClone();
            clone.AccessoryId = AccessoryId.Value;
            clone.PlayerAccessoryId = PlayerAccessoryId.Value;
            clone.Quantity = Quantity.Value;
            clone.PlusValue = PlusValue.Value;
            clone.HitPoint = HitPoint.Value;
            clone.Attack = Attack.Value;
            clone.Defense = Defense.Value;
            clone.Activity = Activity.Value;
            clone.DesignationUnitIdList = new List<long>(DesignationUnitIdList);
            clone.UsableAbilities = new List<AbilityEntity>(UsableAbilities);
            return clone;
        }

        public long GetId() => PlayerAccessoryId.Value;

        public string GetName() => AccessoryName;
    }
}
