using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Mission;
using Newtonsoft.Json.Linq;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// Missions and panel mission sheets. Masters: "mission" (mission_id, name, description,
    /// category, max_progress, start_at, end_at, reward_id, required_player_level, condition_type,
    /// quest_type, stage_id, target_id, mission_sheet_id) and "mission_sheet" (mission_sheet_id,
    /// name, banner_resource_id, back_resource_id, reward_id, start_at, end_at). The player's
    /// sections: "missions" (mission_id, progress, state) and "mission_sheets" (mission_sheet_id,
    /// state). A mission whose required level the player has not reached is locked: it is not found.
    /// </summary>
    public partial class MissionService
    {
        public static MissionService Instance { get; } = new MissionService();

        /// <summary>The missions open to the player (sheet missions left out).</summary>
        public List<MissionEntity> GetAllMissions()
        {
            return MasterData.GetRows("mission").Where(r => !r.Has("mission_sheet_id") && IsUnlocked(r)).Select(MakeMission).ToList();
        }

        /// <summary>A mission of the player's; null when there is none or it is still locked.</summary>
        public MissionEntity FindMission(long missionId)
        {
            var row = MissionRow(missionId);
            return row != null && IsUnlocked(row) ? MakeMission(row) : null;
        }

        /// <summary>The player level that unlocks a mission; null when it needs none.</summary>
        public int? GetRequiredPlayerLevel(long missionId)
        {
            var row = MissionRow(missionId);
            return row != null && row.Has("required_player_level") ? row.GetInt("required_player_level") : (int?)null;
        }

        /// <summary>The open missions whose condition names a stage of a quest.</summary>
        public List<MissionEntity> FindMissionsForStage(QuestType questType, long stageId)
        {
            return MasterData.GetRows("mission")
                .Where(r => r.GetLong("stage_id") == stageId && r.GetEnum<QuestType>("quest_type") == questType && IsUnlocked(r) && r.IsOpen())
                .Select(MakeMission).ToList();
        }

        /// <summary>The panel mission sheets open now whose reward has not been received.</summary>
        public List<MissionSheetEntity> GetMissionSheetsCanCallenge()
        {
            return MasterData.GetRows("mission_sheet").Where(r => r.IsOpen()).Select(MakeSheet)
                .Where(s => s.State != MissionState.Received).ToList();
        }

        public MissionSheetEntity FindMissionSheet(long missionSheetId)
        {
            var row = MasterData.GetRows("mission_sheet").FirstOrDefault(r => r.GetLong("mission_sheet_id") == missionSheetId);
            return row == null ? null : MakeSheet(row);
        }

        /// <summary>Has the server bring the missions that follow the player's state up to date ("mission/sync").</summary>
        public async Task SyncRequiredMission()
        {
            await ApiClient.Post("mission/sync");
        }

        /// <summary>Takes in the server's mission state ("mission/load").</summary>
        public async Task Update()
        {
            await ApiClient.Post("mission/load");
        }

        /// <summary>Receives a mission's reward ("mission/take_reward").</summary>
        public async Task<ItemReceiveState> TakeReward(long missionId)
        {
            return (await TakeRewardsChunk(new List<long> { missionId })).First();
        }

        /// <summary>Receives the rewards of several missions in one request; one state per mission.</summary>
        public async Task<List<ItemReceiveState>> TakeRewardsChunk(List<long> missionIds)
        {
            var data = await ApiClient.Post("mission/take_reward", new Dictionary<string, string>
            {
                { "mission_ids", string.Join(";", missionIds) },
            });
            return ((JArray)data["item_receive_states"]).Values<int>().Select(s => (ItemReceiveState)s).ToList();
        }

        /// <summary>Receives the reward of a completed sheet ("mission/take_sheet_reward").</summary>
        public async Task<ItemReceiveState> TakeSheetReward(long missionSheetId)
        {
            var data = await ApiClient.Post("mission/take_sheet_reward", new Dictionary<string, string>
            {
                { "mission_sheet_id", missionSheetId.ToString() },
            });
            return (ItemReceiveState)data.Value<int>("item_receive_state");
        }

        static DataRecord MissionRow(long missionId)
        {
            return MasterData.GetRows("mission").FirstOrDefault(r => r.GetLong("mission_id") == missionId);
        }

        static bool IsUnlocked(DataRecord row)
        {
            return ItemRecords.Core.GetInt("level") >= row.GetInt("required_player_level");
        }

        static MissionEntity MakeMission(DataRecord r)
        {
            var id = r.GetLong("mission_id");
            var state = ItemRecords.Section("missions").FirstOrDefault(p => p.GetLong("mission_id") == id);
            var progress = state?.GetLong("progress") ?? 0;
            var max = r.GetLong("max_progress");
            var entity = new MissionEntity
            {
                MissionId = id,
                Name = r.GetString("name"),
                Description = r.GetString("description"),
                Category = r.GetEnum<MissionCategoryType>("category"),
                State = state?.GetEnum<MissionState>("state") ?? MissionState.Started,
                Progresss = progress,
                MaxProgress = max,
                StartAt = r.GetTime("start_at") ?? System.DateTime.MinValue,
                EndAt = r.GetTime("end_at") ?? System.DateTime.MaxValue,
                Reward = ItemService.Instance.GetReward(r.GetLong("reward_id")),
            };
            if (r.Has("condition_type"))
            {
                entity.Conditions.Add(new MissionEntity.Condition
                {
                    ConditionType = r.GetEnum<MissionConditionType>("condition_type"),
                    QuestType = r.GetNullableEnum<QuestType>("quest_type"),
                    StageId = r.GetNullableLong("stage_id"),
                    TargetId = r.GetNullableLong("target_id"),
                    IsCleared = progress >= max,
                });
            }
            return entity;
        }

        static MissionSheetEntity MakeSheet(DataRecord r)
        {
            var id = r.GetLong("mission_sheet_id");
            var state = ItemRecords.Section("mission_sheets").FirstOrDefault(p => p.GetLong("mission_sheet_id") == id);
            return new MissionSheetEntity
            {
                MissionSheetId = id,
                Name = r.GetString("name"),
                BannerResourceId = r.GetString("banner_resource_id"),
                BackResourceId = r.GetString("back_resource_id"),
                MissionIds = MasterData.GetRows("mission").Where(m => m.GetLong("mission_sheet_id") == id).Select(m => m.GetLong("mission_id")).ToList(),
                State = state?.GetEnum<MissionState>("state") ?? MissionState.Challenging,
                Reward = ItemService.Instance.GetReward(r.GetLong("reward_id")),
            };
        }
    }
}
