using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace GeServerAgent.Model.Entity.ViewModel.Quest.Battle
{
    /// <summary>What clearing a stage gave: experience and gold, the items found, and the player's level before and after.</summary>
    public class StageClearEntity
    {
        public int AcquisitionExp { get; set; }
        public long AcquisitionGold { get; set; }
        public long CurrentExp { get; set; }
        public int CurrentLevel { get; set; }
        public int NewPlayerLevel { get; set; }
        public int CurrentStaminaMax { get; set; }
        public ItemReceiveState ItemReceiveState { get; set; }
        public bool HasCompletedStageMissions { get; set; }
        public RaidQuestEntity DiscoverRaid { get; set; }
        public List<PickedUpItemEntity> DropMaterials { get; set; } = new List<PickedUpItemEntity>();
        public List<PickedUpItemEntity> TreasureBoxItems { get; set; } = new List<PickedUpItemEntity>();
        public List<PickedUpItemEntity> EnemyDropItems { get; set; } = new List<PickedUpItemEntity>();
        public List<PickedUpItemEntity> BonusItems { get; set; } = new List<PickedUpItemEntity>();
        /// <summary>The total experience each player level starts at; index 0 is level 1.</summary>
        public List<long> PlayerLevelExps { get; set; } = new List<long>();

        /// <summary>The total experience the level starts at; null outside the table.</summary>
        public long? GetRequiredExp(int level)
        {
            if (level < 1 || level > PlayerLevelExps.Count) return null;
            return PlayerLevelExps[level - 1];
        }

        /// <summary>The level a player with this total experience is at.</summary>
        public int GetPlayerLevel(int exp)
        {
            var level = 1;
            for (var i = 1; i < PlayerLevelExps.Count; i++)
            {
                if (PlayerLevelExps[i] > exp) break;
                level = i + 1;
            }
            return level;
        }
    }
}
