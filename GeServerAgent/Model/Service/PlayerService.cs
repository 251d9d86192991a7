using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Core;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Player;
using GeServerAgent.Model.Service.Internal;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// The player: the core fields of the player's data, the experience each level begins at
    /// (master "player_level"), the level each content opens at (master "contents_unlock") and
    /// the notices shown when a level or a first stage clear opens something (master
    /// "notification_message").
    /// </summary>
    public partial class PlayerService
    {
        public static PlayerService Instance { get; } = new PlayerService();

        /// <summary>Squads that every player has; SquadNumber4 and SquadNumber5 open one more each.</summary>
        const int BaseSquadNumber = 3;

        /// <summary>The player's profile on the platform, as the platform sent it.</summary>
        public PlayerProfile Profile { get; set; }

        DataRecord Core => PlayerDataService.Instance.Core;

        public long GetId()
        {
            return Core.GetLong("player_id");
        }

        public string GetName()
        {
            return Core.GetString("name");
        }

        public int GetLevel()
        {
            return Core.GetInt("level");
        }

        public int GetStamina()
        {
            return Core.GetInt("stamina");
        }

        public int GetRaidPoint()
        {
            return Core.GetInt("raid_point");
        }

        /// <summary>The total experience at which the level begins; past the last level, that of the last.</summary>
        public long GetLevelStartExp(int level)
        {
            var rows = MasterData.GetRows("player_level");
            var row = rows.FirstOrDefault(r => r.GetInt("level") == level) ?? rows.OrderBy(r => r.GetInt("level")).LastOrDefault();
            return row == null ? 0 : row.GetLong("start_exp");
        }

        /// <summary>The player level the content opens at; 0 when it is open from the start.</summary>
        public int GetContentsUnlockPlayerLevel(ContentsType contentsType)
        {
            var row = MasterData.GetRows("contents_unlock").FirstOrDefault(r => (ContentsType)System.Enum.Parse(typeof(ContentsType), r.GetString("contents_type")) == contentsType);
            return row == null ? 0 : row.GetInt("player_level");
        }

        public bool IsUnlockedContents(ContentsType contentsType)
        {
            return GetLevel() >= GetContentsUnlockPlayerLevel(contentsType);
        }

        public int GetMaxSquadNumber()
        {
            return BaseSquadNumber
                + (IsUnlockedContents(ContentsType.SquadNumber4) ? 1 : 0)
                + (IsUnlockedContents(ContentsType.SquadNumber5) ? 1 : 0);
        }

        /// <summary>What reaching the level opens, as notices.</summary>
        public List<string> GetNotificationMessagesOnLevelUp(int level)
        {
            return MasterData.GetRows("notification_message")
                .Where(r => r.GetString("timing") == "LevelUp" && r.GetInt("level") == level)
                .Select(r => r.GetString("message"))
                .ToList();
        }

        /// <summary>What clearing the stage for the first time opens, as notices.</summary>
        public List<string> GetNotificationMessagesForOnStageClear(QuestType questType, long stageId)
        {
            return MasterData.GetRows("notification_message")
                .Where(r => r.GetString("timing") == "StageClear" && (QuestType)System.Enum.Parse(typeof(QuestType), r.GetString("quest_type")) == questType && r.GetLong("stage_id") == stageId)
                .Select(r => r.GetString("message"))
                .ToList();
        }
    }
}
