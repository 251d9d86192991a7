using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Security;

namespace GeServerAgent.Model.Entity.ViewModel.Quest
{
    /// <summary>A raid boss the player found, joined or fought, and its state.</summary>
    public class RaidQuestEntity
    {
        /// <summary>Sends a request for help with a raid boss to the server; set by the service that owns raids.</summary>
        public static Func<RaidQuestEntity, RaidReliefType, Task> ReliefRequester { get; set; }

        public SecretLong PlayerRaidId { get; set; }
        public long RaidQuestId { get; set; }
        public long RaidId { get; set; }
        public RaidEntity Raid { get; set; }
        public RaidType RaidType { get; set; }
        public RaidQuestStateType State { get; set; }
        public long BossId { get; set; }
        public string BossName { get; set; }
        public UnitType BossUnitType { get; set; }
        public string ResourceId { get; set; }
        public Rarity Rarity { get; set; }
        public long Level { get; set; }
        public BattleAttribute WeakAttribute { get; set; }
        public SecretLong EnemyMaxHp { get; set; }
        public long DealtDamage { get; set; }
        /// <summary>Seconds left to fight the boss.</summary>
        public int TimeLimit { get; set; }
        /// <summary>Minutes a summoned boss stays; set for a boss not summoned yet.</summary>
        public SecretInt ExpireMinutes { get; set; }
        public DateTime FinishedAt { get; set; }
        public bool IsChallengingQuest { get; set; }
        public bool IsFriendRescue { get; set; }
        public bool IsReliefQuest { get; set; }
        public bool IsReliefRequested { get; set; }
        /// <summary>Whether the player may ask for help with the boss.</summary>
        public RaidReliefPermitType ReliefPermitType { get; set; }
        public bool IsUnSummonQuest { get; set; }
        /// <summary>The turns a squad may fight the boss for; null when the raid is not limited by turns.</summary>
        public int? LimitationTurn { get; set; }
        /// <summary>The boss costs one raid point less to fight.</summary>
        public bool LessUsePoint { get; set; }

        /// <summary>Asks for help with the boss (from friends, or from everyone as well); the boss is then marked as helped.</summary>
        public async Task RequestRelief(RaidReliefType reliefType)
        {
            if (ReliefRequester != null)
            {
                await ReliefRequester(this, reliefType);
            }
            IsReliefRequested = true;
        }
    }
}
