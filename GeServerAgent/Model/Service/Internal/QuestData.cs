using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GeServerAgent.Core;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Quest;

namespace GeServerAgent.Model.Service.Internal
{
    /// <summary>
    /// The quest masters and the player's stage records, read for the quest services.
    ///
    /// Masters: "quest" (quest_id, area_id, quest_type, name, sort_order, resource_id, open_days,
    /// open_item_id, open_item_count, event_id): a zone of an area, an event quest, a day-of-week
    /// quest or a dungeon; "quest_stage" (stage_id, quest_id, name, stamina, difficulty, exp, gold,
    /// section_number, floor_number, battle_map_id): its stages in order; "item" for the items
    /// named. Player sections: "stages" (stage_id, clear_count), "items" (item_id, count).
    /// </summary>
    internal static class QuestData
    {
        public static IEnumerable<DataRecord> Quests => MasterData.GetRows("quest");

        public static IEnumerable<DataRecord> StageRows => MasterData.GetRows("quest_stage");

        public static DataRecord FindQuest(long questId) => Quests.FirstOrDefault(q => q.GetLong("quest_id") == questId);

        public static QuestType GetQuestType(DataRecord quest) => ParseEnum<QuestType>(quest?.GetString("quest_type"));

        public static IEnumerable<DataRecord> QuestsOf(QuestType questType) =>
            Quests.Where(q => GetQuestType(q) == questType).OrderBy(q => q.GetInt("sort_order"));

        public static T ParseEnum<T>(string value) where T : struct
        {
            T result;
            return Enum.TryParse(value, true, out result) ? result : default(T);
        }

        /// <summary>The stage rows of a quest, in the order they are played.</summary>
        public static List<DataRecord> StageRowsOf(long questId) =>
            StageRows.Where(s => s.GetLong("quest_id") == questId)
                .OrderBy(s => s.GetInt("section_number")).ThenBy(s => s.GetInt("floor_number")).ThenBy(s => s.GetLong("stage_id")).ToList();

        public static DataRecord FindStageRow(long stageId) => StageRows.FirstOrDefault(s => s.GetLong("stage_id") == stageId);

        public static int GetClearCount(long stageId)
        {
            var record = PlayerDataService.Instance.GetSection("stages").FirstOrDefault(r => r.GetLong("stage_id") == stageId);
            return record == null ? 0 : record.GetInt("clear_count");
        }

        /// <summary>
        /// The stages played one after another: every story stage of a difficulty in area and zone
        /// order, else the stages of the quest (of the section, for a dungeon).
        /// </summary>
        static List<DataRecord> Sequence(DataRecord stage)
        {
            var quest = FindQuest(stage.GetLong("quest_id"));
            var questType = GetQuestType(quest);
            if (questType == QuestType.Main)
            {
                var areaOrder = MasterData.GetRows("area").ToDictionary(a => a.GetLong("area_id"), a => a.GetInt("sort_order"));
                var difficulty = stage.GetString("difficulty");
                return QuestsOf(QuestType.Main)
                    .OrderBy(q => areaOrder.TryGetValue(q.GetLong("area_id"), out var order) ? order : int.MaxValue)
                    .ThenBy(q => q.GetInt("sort_order"))
                    .SelectMany(q => StageRowsOf(q.GetLong("quest_id")))
                    .Where(s => s.GetString("difficulty") == difficulty).ToList();
            }
            var stages = StageRowsOf(quest.GetLong("quest_id"));
            return questType == QuestType.Dungeon
                ? stages.Where(s => s.GetInt("section_number") == stage.GetInt("section_number")).ToList()
                : stages;
        }

        /// <summary>A stage is open when it comes first or the stage before it is cleared.</summary>
        public static bool IsChallengeable(DataRecord stage)
        {
            var sequence = Sequence(stage);
            var index = sequence.FindIndex(s => s.GetLong("stage_id") == stage.GetLong("stage_id"));
            return index <= 0 || GetClearCount(sequence[index - 1].GetLong("stage_id")) > 0;
        }

        public static QuestStageEntity MakeStage(DataRecord row)
        {
            if (row == null) return null;
            var quest = FindQuest(row.GetLong("quest_id"));
            var stageId = row.GetLong("stage_id");
            var questId = row.GetLong("quest_id");
            var clearCount = GetClearCount(stageId);
            var stage = new QuestStageEntity
            {
                StageId = stageId,
                QuestType = GetQuestType(quest),
                ParentId = questId,
                SectionNumber = row.GetInt("section_number"),
                SectionId = questId * 100 + row.GetInt("section_number"),
                SectionName = quest?.GetString("name"),
                FloorNumber = row.GetInt("floor_number"),
                StageName = row.GetString("name"),
                Difficulty = ParseEnum<StageDifficulty>(row.GetString("difficulty")),
                BattleMapId = row.GetLong("battle_map_id"),
                RequiredStamina = row.GetInt("stamina"),
                ClearCount = clearCount,
                IsCleared = clearCount > 0,
                IsChallengeable = IsChallengeable(row),
                StartAt = DateTime.MinValue,
                EndAt = DateTime.MaxValue,
            };
            var openItem = MakeOpenItem(quest);
            if (openItem != null)
            {
                stage.QuestOpenItems.Add(openItem);
            }
            return stage;
        }

        /// <summary>The item that opens the quest outside its times, with the count one start takes.</summary>
        public static BaseItemEntity MakeOpenItem(DataRecord quest)
        {
            if (quest == null || !quest.Has("open_item_id")) return null;
            var item = MakeItem(quest.GetLong("open_item_id"));
            item.Quantity = quest.GetInt("open_item_count");
            return item;
        }

        /// <summary>An item of the item master with the count the player holds.</summary>
        public static BaseItemEntity MakeItem(long itemId)
        {
            var row = MasterData.GetRows("item").FirstOrDefault(i => i.GetLong("item_id") == itemId);
            return new BaseItemEntity
            {
                Id = itemId,
                Name = row?.GetString("name"),
                Description = row?.GetString("description"),
                ItemType = ParseEnum<ItemType>(row?.GetString("item_type")),
                ResourceId = itemId.ToString(CultureInfo.InvariantCulture),
                Quantity = GetItemCount(itemId),
            };
        }

        public static int GetItemCount(long itemId)
        {
            var record = PlayerDataService.Instance.GetSection("items").FirstOrDefault(r => r.GetLong("item_id") == itemId);
            return record == null ? 0 : record.GetInt("count");
        }

        /// <summary>The days of the week a quest is open ("Monday;Thursday"); empty when it is always open.</summary>
        public static List<DayOfWeek> GetOpenDays(DataRecord quest) =>
            (quest?.GetString("open_days") ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(d => ParseEnum<DayOfWeek>(d.Trim())).ToList();
    }
}
