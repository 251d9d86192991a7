using System;
using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Ability;
using GeServerAgent.Model.Entity.ViewModel.BattleMedal;
using GeServerAgent.Security;

namespace GeServerAgent.Model.Entity.ViewModel.Guardian
{
    /// <summary>
    /// A guardian of the player's box or of the master, filled from the server's answer and the
    /// guardian master.
    /// </summary>
    public class GuardianEntity : IEnhanceableEntity
    {
        public SecretLong GuardianId { get; set; } = 0;
        public SecretLong PlayerGuardianId { get; set; } = 0;
        public string GuardianName { get; set; }
        public string Description { get; set; }
        public string IconResourceId { get; set; }
        /// <summary>The guardian's battle animation.</summary>
        public string SpineResourceId { get; set; }
        public Rarity Rarity { get; set; }
        public BattleAttribute BattleAttribute { get; set; }
        public SecretInt PlusValue { get; set; } = 0;
        public int MaxPlusValue { get; set; }
        public SecretInt HitPoint { get; set; } = 0;
        public SecretInt Attack { get; set; } = 0;
        public SecretInt Defense { get; set; } = 0;
        public SecretInt Activity { get; set; } = 0;
        public bool IsLock { get; set; }
        public DateTime CreatedAt { get; set; }
        public MedalEntity BurstMedal { get; set; }
        public List<AbilityEntity> Abilities { get; set; } = new List<AbilityEntity>();

        /// <summary>The sum of the four status values.</summary>
        public int TotalPower => HitPoint + Attack + Defense + Activity;

        public bool IsMaxPlusValue() => PlusValue >= MaxPlusValue;

        /// <summary>The player's guardian, else the master guardian.</summary>
        public string GetPrimaryKey()
        {
            return PlayerGuardianId.Value != 0 ? $"{PlayerGuardianId.Value}" : $"guardian_{GuardianId.Value}";
        }

        public long GetId() => PlayerGuardianId.Value;

        public string GetName() => GuardianName;
    }
}
