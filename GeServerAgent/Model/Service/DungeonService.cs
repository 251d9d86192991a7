using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Model.Service.Internal;
using GeServerAgent.Model.Service.Internal.Context;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// Dungeons: quests of the "quest" master of type Dungeon, opened by clearing the stage named
    /// in open_stage_id, made of sections whose floors are played one after another. A section
    /// is entered with one of its key items ("quest_open_item" master: quest_open_item_id,
    /// open_target_id = the section, item_id, need_quantity, information). The floor the player
    /// is on is kept by the server in the player's "dungeon" section (dungeon_quest_id, stage_id,
    /// meal_item_id).
    /// </summary>
    public partial class DungeonService
    {
        public static DungeonService Instance { get; } = new DungeonService();

        readonly Dictionary<long, QuestOpenItemEntity> _selectedKeys = new Dictionary<long, QuestOpenItemEntity>();

        public List<DungeonQuestEntity> GetOpenedDungeonQuests() =>
            QuestData.QuestsOf(QuestType.Dungeon).Where(IsOpened).Select(MakeDungeon).ToList();

        /// <summary>The first dungeon after the given one (by order) that is not open yet, or null.</summary>
        public DungeonQuestEntity GetNextUnOpenDungeon(DungeonQuestEntity after)
        {
            var dungeons = QuestData.QuestsOf(QuestType.Dungeon).ToList();
            var index = dungeons.FindIndex(d => d.GetLong("quest_id") == after?.DungeonQuestId);
            var next = dungeons.Skip(index + 1).FirstOrDefault(d => !IsOpened(d));
            return next == null ? null : MakeDungeon(next);
        }

        /// <summary>What opens the dungeon: clearing the stage named in its master.</summary>
        public string GetOpenConditionDescription(DungeonQuestEntity dungeon, bool isEmpty = false)
        {
            if (dungeon == null) return isEmpty ? "挑戦できるダンジョンがありません" : string.Empty;
            var quest = QuestData.FindQuest(dungeon.DungeonQuestId);
            var stage = quest == null ? null : QuestData.FindStageRow(quest.GetLong("open_stage_id"));
            return stage == null ? string.Empty : "「" + stage.GetString("name") + "」をクリアすると開放されます";
        }

        /// <summary>What opens the floor: clearing the floor before it.</summary>
        public string GetOpenConditionDescription(QuestStageEntity stage, bool isEmpty = false)
        {
            if (stage == null) return string.Empty;
            var before = StagesOf(stage.ParentId).TakeWhile(s => s.StageId != stage.StageId).LastOrDefault();
            return before == null ? string.Empty : "「" + before.StageName + "」をクリアすると開放されます";
        }

        public IEnumerable<QuestStageEntity> GetDungeonQuestStages(long dungeonQuestId) => StagesOf(dungeonQuestId);

        /// <summary>The floor the player is on, or null when no dungeon is under way.</summary>
        public QuestStageEntity GetCurrentDungeonStage()
        {
            var data = GetDungeonQuestData();
            return data == null ? null : QuestData.MakeStage(QuestData.FindStageRow(data.StageId));
        }

        public DungeonQuestDataEntity GetDungeonQuestData()
        {
            var record = PlayerDataService.Instance.GetSection("dungeon").FirstOrDefault();
            if (record == null || !record.Has("stage_id")) return null;
            return new DungeonQuestDataEntity
            {
                DungeonQuestId = record.GetLong("dungeon_quest_id"),
                StageId = record.GetLong("stage_id"),
                MealSpecId = record.Has("meal_item_id") ? record.GetLong("meal_item_id") : (long?)null,
            };
        }

        /// <summary>The floor number the player is on; 0 when no dungeon is under way.</summary>
        public int GetCurrentFloorNumber() => GetCurrentDungeonStage()?.FloorNumber ?? 0;

        /// <summary>The floor after the current one in the same section, or null on the section's last floor.</summary>
        public QuestStageEntity GetSameSectionNextStage()
        {
            var current = GetCurrentDungeonStage();
            if (current == null) return null;
            return StagesOf(current.ParentId).Where(s => s.SectionNumber == current.SectionNumber)
                .FirstOrDefault(s => s.FloorNumber > current.FloorNumber);
        }

        /// <summary>The first floor after the cleared one that can be started (the next section's first floor at a section's end).</summary>
        public QuestStageEntity GetNextStartableStage(QuestStageEntity lastCleared)
        {
            if (lastCleared == null) return null;
            return StagesOf(lastCleared.ParentId).SkipWhile(s => s.StageId != lastCleared.StageId).Skip(1).FirstOrDefault();
        }

        public bool IsSectionLastFloor(long dungeonQuestId, int sectionNumber, long stageId) =>
            StagesOf(dungeonQuestId).Where(s => s.SectionNumber == sectionNumber).LastOrDefault()?.StageId == stageId;

        /// <summary>Whether the stage is its section's last floor and cleared.</summary>
        public bool IsSectionLastCleared(QuestStageEntity stage) =>
            stage != null && stage.IsCleared && IsSectionLastFloor(stage.ParentId, stage.SectionNumber, stage.StageId);

        /// <summary>A section can be entered once its first floor is open and the player holds one of its keys.</summary>
        public bool CanChallengeSection(DungeonQuestSectionEntity section) =>
            section?.firstStage != null && section.firstStage.IsChallengeable
            && GetSectionChallengeKey(section.Id).Any(k => k.Item.Quantity >= k.NeedQuantity);

        public IEnumerable<QuestOpenItemEntity> GetSectionChallengeKey(long sectionId) =>
            MasterData.GetRows("quest_open_item").Where(r => r.GetLong("open_target_id") == sectionId).Select(r => new QuestOpenItemEntity
            {
                QuestOpenItemId = r.GetLong("quest_open_item_id"),
                OpenTargetId = sectionId,
                NeedQuantity = r.GetInt("need_quantity"),
                Infomation = r.GetString("information"),
                Item = QuestData.MakeItem(r.GetLong("item_id")),
            }).ToList();

        /// <summary>The key the player picked for the section, or null.</summary>
        public QuestOpenItemEntity GetSelectedSectionKey(long sectionId)
        {
            QuestOpenItemEntity key;
            return _selectedKeys.TryGetValue(sectionId, out key) ? GetSectionChallengeKey(sectionId).FirstOrDefault(k => k.QuestOpenItemId == key.QuestOpenItemId) : null;
        }

        public void SelectSectionKey(long sectionId, QuestOpenItemEntity key)
        {
            _selectedKeys[sectionId] = key;
        }

        /// <summary>
        /// Starts a later floor as the dungeon goes on, or the floor the player is on again: the
        /// section's key was spent on entering it. Returns the quest under way, or null when the
        /// server did not start it.
        /// </summary>
        public async Task<QuestContext> StartDungeonStage(QuestStageEntity stage)
        {
            var context = QuestService.Instance.Context;
            var partyNumber = context.PartyNo > 0 ? (int)context.PartyNo : 1;
            var state = await QuestService.Instance.StartQuest(stage, partyNumber, string.Empty, context.Retry?.meal, false);
            return state == QuestStartState.Success ? QuestService.Instance.Context : null;
        }

        /// <summary>Leaves the dungeon, keeping nothing of the floor ("dungeon/pull_back").</summary>
        public async Task PullBackDungeonStage()
        {
            await ApiClient.Post("dungeon/pull_back");
            QuestService.Instance.Context.Stage = null;
        }

        /// <summary>Leaves the dungeon with what the squads picked up ("dungeon/escape"); the stage stays for the result screen.</summary>
        public async Task<StageClearEntity> EscapeDungeonStage()
        {
            var data = await ApiClient.Post("dungeon/escape", new Dictionary<string, string> { ["spots"] = CommonQuestService.PickedUpSpots() });
            return CommonQuestService.MakeStageClear(data);
        }

        static bool IsOpened(DataRecord dungeon) =>
            !dungeon.Has("open_stage_id") || QuestData.GetClearCount(dungeon.GetLong("open_stage_id")) > 0;

        static List<QuestStageEntity> StagesOf(long dungeonQuestId) =>
            QuestData.StageRowsOf(dungeonQuestId).Select(QuestData.MakeStage).ToList();

        static DungeonQuestEntity MakeDungeon(DataRecord row)
        {
            var data = Instance.GetDungeonQuestData();
            var current = data != null && data.DungeonQuestId == row.GetLong("quest_id") ? QuestData.MakeStage(QuestData.FindStageRow(data.StageId)) : null;
            return new DungeonQuestEntity
            {
                DungeonQuestId = row.GetLong("quest_id"),
                Name = row.GetString("name"),
                ResourceId = row.GetString("resource_id"),
                SelectedSectionId = current?.SectionId,
                Stages = StagesOf(row.GetLong("quest_id")),
            };
        }
    }
}
