using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Event;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Model.Service.Internal;
using GeServerAgent.Model.Service.Internal.Context;
using Newtonsoft.Json.Linq;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// The quests the player can play (story zones, events, day-of-week quests), read from the
    /// quest masters and the player's stage records, and the quest being played (Context).
    /// </summary>
    public partial class QuestService
    {
        public static QuestService Instance { get; } = new QuestService();

        /// <summary>The quest being played; set when a quest starts.</summary>
        public QuestContext Context { get; internal set; } = new QuestContext();

        public bool Initialized { get; private set; }

        /// <summary>Starts the quest state afresh: no quest under way, battle settings at their start.</summary>
        public void Initialize()
        {
            Context = new QuestContext { BattleSpeed = 1, BattleMapSpeed = 1 };
            Initialized = true;
        }

        /// <summary>The stamina a start of the stage takes.</summary>
        public int GetCurenntRequiredStamina(QuestStageEntity stage)
        {
            if (stage == null) return 0;
            var row = QuestData.FindStageRow(stage.StageId);
            return row != null ? row.GetInt("stamina") : stage.RequiredStamina;
        }

        public QuestStageEntity GetAreaZoneStage(long stageId) => QuestData.MakeStage(QuestData.FindStageRow(stageId));

        /// <summary>Whether every squad of the party fights in turn in the quest (quest master vs_numbers).</summary>
        public bool IsVsNumbers(QuestType? questType, long? parentId)
        {
            if (!parentId.HasValue || !questType.HasValue) return false;
            var quest = QuestData.FindQuest(parentId.Value);
            return quest != null && QuestData.GetQuestType(quest) == questType && quest.GetBool("vs_numbers");
        }

        /// <summary>A versus-numbers event quest is open once its first stage is.</summary>
        public bool IsReleaseVsNumbersQuest(long eventQuestId) => GetEventStages(eventQuestId).Any(s => s.IsChallengeable);

        /// <summary>What opens a closed versus-numbers quest: clearing the event quest before it.</summary>
        public string GetCanNotChallengeTermForVsNumbers(long eventQuestId)
        {
            var quest = QuestData.FindQuest(eventQuestId);
            var before = QuestData.QuestsOf(QuestType.Event)
                .Where(q => q.GetLong("event_id") == quest?.GetLong("event_id") && q.GetInt("sort_order") < quest.GetInt("sort_order"))
                .LastOrDefault();
            return before == null ? string.Empty : "「" + before.GetString("name") + "」をクリアすると挑戦できます";
        }

        public List<EventQuestEntity> GetEventQuests() => QuestData.QuestsOf(QuestType.Event).Select(MakeEventQuest).ToList();

        public EventQuestEntity GetEventQuestById(long eventQuestId)
        {
            var quest = QuestData.FindQuest(eventQuestId);
            return quest == null ? null : MakeEventQuest(quest);
        }

        public IEnumerable<QuestStageEntity> GetEventStages(long eventQuestId) => MakeStages(eventQuestId);

        /// <summary>The items the event's stages drop.</summary>
        public List<BaseItemEntity> GetEventGatheringItem(long eventId)
        {
            var stageIds = new HashSet<long>(QuestData.Quests.Where(q => q.GetLong("event_id") == eventId)
                .SelectMany(q => QuestData.StageRowsOf(q.GetLong("quest_id"))).Select(s => s.GetLong("stage_id")));
            return MasterData.GetRows("stage_drop").Where(d => stageIds.Contains(d.GetLong("stage_id")))
                .Select(d => d.GetLong("item_id")).Distinct().Select(QuestData.MakeItem).ToList();
        }

        /// <summary>The introduction of an event whose quests are listed; null for another event.</summary>
        public EventQuestOverviewEntity GetEventOverview(long eventId)
        {
            var quest = QuestData.Quests.Where(q => q.GetLong("event_id") == eventId).OrderBy(q => q.GetInt("sort_order")).FirstOrDefault();
            if (quest == null) return null;
            return new EventQuestOverviewEntity
            {
                EventId = eventId,
                BackGroundResourceId = quest.GetString("resource_id"),
                OverviewText = quest.GetString("name"),
                EndTimeText = string.Empty,
            };
        }

        /// <summary>The count of each item a start of the event stage takes.</summary>
        public IEnumerable<int> GetEventQuestOpenItemNum(long stageId)
        {
            var stage = QuestData.FindStageRow(stageId);
            var quest = stage == null ? null : QuestData.FindQuest(stage.GetLong("quest_id"));
            return quest != null && quest.Has("open_item_id") ? new[] { quest.GetInt("open_item_count") } : new int[0];
        }

        /// <summary>Whether the player holds the items a start of the event stage takes.</summary>
        public bool IsChallengeableByUseItemEventStage(long stageId)
        {
            var stage = QuestData.FindStageRow(stageId);
            return stage != null && HasOpenItems(QuestData.FindQuest(stage.GetLong("quest_id")));
        }

        public List<DayOfWeekQuestEntity> GetDayOfWeekQuests() => QuestData.QuestsOf(QuestType.DayOfWeek).Select(MakeDayOfWeekQuest).ToList();

        public DayOfWeekQuestEntity GetDayOfWeekQuest(long dayOfWeekQuestId)
        {
            var quest = QuestData.FindQuest(dayOfWeekQuestId);
            return quest == null ? null : MakeDayOfWeekQuest(quest);
        }

        public IEnumerable<QuestStageEntity> GetDayOfWeekStages(long dayOfWeekQuestId) => MakeStages(dayOfWeekQuestId);

        /// <summary>The schedule pictures of the day-of-week quests; null when there is none.</summary>
        public List<DayOfWeekQuestImageEntity> GetDayOfWeekQuestImage()
        {
            var list = QuestData.QuestsOf(QuestType.DayOfWeek).Where(q => q.Has("resource_id"))
                .Select(q => new DayOfWeekQuestImageEntity { ResourceId = q.GetString("resource_id") }).ToList();
            return list.Count == 0 ? null : list;
        }

        public bool IsChallengeableByUseItemDayOfWeek(long dayOfWeekQuestId) => HasOpenItems(QuestData.FindQuest(dayOfWeekQuestId));

        /// <summary>A day-of-week quest can be played on its days, or on others with its items.</summary>
        public bool CanChallengeWeekQuest(long dayOfWeekQuestId)
        {
            var quest = GetDayOfWeekQuest(dayOfWeekQuestId);
            return quest != null && (quest.IsChallengeableNow || IsChallengeableByUseItemDayOfWeek(dayOfWeekQuestId));
        }

        public bool IsReprintEvent(long eventId) =>
            QuestData.QuestsOf(QuestType.ReprintRegular).Any(q => q.GetLong("event_id") == eventId);

        public List<QuestStageEntity> GetReprintRegularEventStageListByEventId(long eventId) =>
            QuestData.QuestsOf(QuestType.ReprintRegular).Where(q => q.GetLong("event_id") == eventId)
                .SelectMany(q => MakeStages(q.GetLong("quest_id"))).ToList();

        /// <summary>
        /// Starts a story, event or day-of-week stage again or afresh with the party and the guest
        /// squad, eating the meal if one is given.
        /// </summary>
        public Task<QuestStartState> StartBasicQuest(QuestStageEntity stage, int partyNumber, bool isRetry, ISquadEntity guestSquad = null, MealEntity meal = null)
        {
            return StartQuest(stage, partyNumber, guestSquad?.GetPrimaryKey() ?? string.Empty, meal, isRetry);
        }

        /// <summary>
        /// Asks the server to start the stage ("quest/start"). The server answers with the start's
        /// state; when it started, the quest's context is made from the answer.
        /// </summary>
        internal async Task<QuestStartState> StartQuest(QuestStageEntity stage, int partyNumber, string guestKey, MealEntity meal, bool isRetry, Dictionary<string, string> more = null)
        {
            var parameters = new Dictionary<string, string>
            {
                ["quest_type"] = stage.QuestType.ToString(),
                ["stage_id"] = stage.StageId.ToString(CultureInfo.InvariantCulture),
                ["party_number"] = partyNumber.ToString(CultureInfo.InvariantCulture),
                ["guest_key"] = guestKey ?? string.Empty,
                ["meal_item_id"] = meal?.Item != null ? meal.Item.Id.ToString(CultureInfo.InvariantCulture) : string.Empty,
                ["retry"] = isRetry ? "1" : "0",
            };
            foreach (var pair in more ?? new Dictionary<string, string>())
            {
                parameters[pair.Key] = pair.Value;
            }
            var data = await ApiClient.Post("quest/start", parameters);
            var state = QuestData.ParseEnum<QuestStartState>(data.Value<string>("state"));
            if (state != QuestStartState.Success) return state;

            var previous = Context;
            var quest = QuestData.FindQuest(stage.ParentId);
            Context = new QuestContext
            {
                QuestType = stage.QuestType,
                QuestName = quest?.GetString("name"),
                PartyNo = partyNumber,
                GuestKey = guestKey,
                IsVsNumbers = IsVsNumbers(stage.QuestType, stage.ParentId),
                BattleAuto = previous.BattleAuto,
                BattleAutoBurst = previous.BattleAutoBurst,
                BattleAutoGuardian = previous.BattleAutoGuardian,
                BattleAutoMenu = previous.BattleAutoMenu,
                BattleSpeed = previous.BattleSpeed,
                BattleMapSpeed = previous.BattleMapSpeed,
                // A retry sets the squads out on the routes they took before.
                Retry = new QuestRetryInfo
                {
                    useMeal = meal != null,
                    meal = meal,
                    InitialRouteNumbers = isRetry ? previous.Stage?.CurrentMap?.Squads.Select(s => s.RouteIndex).ToArray() : null,
                },
                Stage = new QuestStageContext
                {
                    CurrentState = new QuestStageState { Entity = QuestData.MakeStage(QuestData.FindStageRow(stage.StageId)) },
                },
            };
            Context.Stage.CurrentMap = BattleMapService.Instance.MakeMap(stage, data["squads"]);
            Context.SupportUnits = (data["support_units"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                .Select(u => BattleService.MakeStageUnit(u, true).Unit).ToList();
            Context.InitialSupportUnitCount = Context.SupportUnits.Count;
            return state;
        }

        /// <summary>Gives the quest up ("quest/end"); the quest under way is over.</summary>
        public async Task EndState()
        {
            await ApiClient.Post("quest/end");
            Context.Stage = null;
        }

        static bool HasOpenItems(DataRecord quest)
        {
            var item = QuestData.MakeOpenItem(quest);
            return item != null && QuestData.GetItemCount(item.Id) >= item.Quantity;
        }

        static List<QuestStageEntity> MakeStages(long questId) => QuestData.StageRowsOf(questId).Select(QuestData.MakeStage).ToList();

        static EventQuestEntity MakeEventQuest(DataRecord quest)
        {
            var entity = new EventQuestEntity
            {
                EventQuestId = quest.GetLong("quest_id"),
                EventId = quest.GetLong("event_id"),
                Name = quest.GetString("name"),
                BannerResourceId = quest.GetString("resource_id"),
                Priority = quest.GetInt("sort_order"),
            };
            var item = QuestData.MakeOpenItem(quest);
            if (item != null) entity.QuestOpenItems.Add(item);
            return entity;
        }

        static DayOfWeekQuestEntity MakeDayOfWeekQuest(DataRecord quest)
        {
            var entity = new DayOfWeekQuestEntity
            {
                DayOfWeekQuestId = quest.GetLong("quest_id"),
                Name = quest.GetString("name"),
                BannerResourceId = quest.GetString("resource_id"),
                OpenDaysOfWeek = QuestData.GetOpenDays(quest),
            };
            var item = QuestData.MakeOpenItem(quest);
            if (item != null) entity.QuestOpenItems.Add(item);
            return entity;
        }
    }
}
