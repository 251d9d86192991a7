using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Service.ApiTask.Raid;
using GeServerAgent.Model.Service.ApiTask.RaidEvent;
using GeServerAgent.Model.Service.Internal;
using Newtonsoft.Json.Linq;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// Raid events: the boss the player summons with the event's items, the scores and the reward
    /// tiers they open.
    ///
    /// Masters: "raid_event" (raid_event_id, event_id, raid_event_type, is_again, target_value,
    /// minimal_damage, quest_open_item_id, gathering_item_id, open_required_quantity,
    /// raid_quest_id) and "raid_event_reward" (event_reward_id, raid_event_id, reward_type,
    /// required_score, reward_id: the items of the master "reward"). The player's sections
    /// "raid_events" (raid_event_id, private_score, public_score, total_damage) and
    /// "raid_event_rewards" (event_reward_id: the tiers received) come with each raid event answer,
    /// with the bosses ("raid_quests", RaidService) and the items.
    /// </summary>
    public class RaidEventService
    {
        public static RaidEventService Instance { get; } = new RaidEventService();

        /// <summary>What the raid event panel shows besides the event: the reward tiers the player may receive now.</summary>
        public class RaidEventPanelInfo
        {
            /// <summary>Personal tiers (discoveries and defeats) to receive.</summary>
            public int AcceptableDiscoverDefeatRewardQuantity { get; set; }
            /// <summary>Public tiers (everyone's damage or defeats) to receive.</summary>
            public int AcceptableTotalDamageRewardQuantity { get; set; }
        }

        /// <summary>The events as entities, one per raid_event_id, kept so that the panels see the counts change.</summary>
        readonly Dictionary<long, RaidEventEntity> _raidEvents = new Dictionary<long, RaidEventEntity>();

        long _currentRaidEventId;

        /// <summary>The boss summoned last in the raid event the panel shows; null before the first.</summary>
        public RaidQuestEntity CurrentRaidEventQuest { get; private set; }

        /// <summary>The raid event held with an event, filled from the player's data.</summary>
        public RaidEventEntity GetRaidEventEntity(long eventId)
        {
            var row = MasterData.GetRows("raid_event").FirstOrDefault(r => r.GetLong("event_id") == eventId);
            return row == null ? null : Refresh(row);
        }

        /// <summary>Loads the player's state in a raid event: the boss summoned last and the reward tiers to receive.</summary>
        public async Task<RaidEventPanelInfo> GetCurrentEventQuest(long raidEventId)
        {
            await Load(raidEventId);
            var raidEvent = Refresh(GetMaster(raidEventId));
            return new RaidEventPanelInfo
            {
                AcceptableDiscoverDefeatRewardQuantity = ReadStates(raidEventId, GetRewardTypeByRaidEvent(raidEvent, true)).Count(s => s.receivable),
                AcceptableTotalDamageRewardQuantity = ReadStates(raidEventId, GetRewardTypeByRaidEvent(raidEvent, false)).Count(s => s.receivable),
            };
        }

        /// <summary>Summons a boss of the current raid event, spending the event's open items.</summary>
        public async Task OpenRaidEventQuest()
        {
            await ApiClient.Post("raid_event/open", new Dictionary<string, string> { { "raid_event_id", RaidService.ToText(_currentRaidEventId) } });
            Refresh(GetMaster(_currentRaidEventId));
        }

        /// <summary>The kind of reward tiers of an event: the personal ones (returnMax), else the public ones.</summary>
        public RaidRewardType GetRewardTypeByRaidEvent(RaidEventEntity raidEvent, bool returnMax)
        {
            if (raidEvent.RaidEventType == RaidEventType.BATTLE)
            {
                return returnMax ? RaidRewardType.BATTLE_PERSONAL_REWARD : RaidRewardType.BATTLE_PUBLIC_REWARD;
            }
            return returnMax ? RaidRewardType.BOSS_PERSONAL_REWARD : RaidRewardType.BOSS_STAGE_REWARD;
        }

        /// <summary>Loads the scores and the tiers of one kind of reward.</summary>
        public async Task<RaidEventRewardTaskResult> GetEventRewardState(RaidRewardType rewardType, long raidEventId)
        {
            await Load(raidEventId);
            return MakeResult(raidEventId, rewardType, null);
        }

        public Task<RaidEventRewardTaskResult> ReceivePrivateReward(long eventRewardId, long raidEventId)
        {
            return Receive(raidEventId, GetRewardType(eventRewardId), new[] { eventRewardId });
        }

        public Task<RaidEventRewardTaskResult> ReceivePublicReward(long eventRewardId, long raidEventId)
        {
            return Receive(raidEventId, GetRewardType(eventRewardId), new[] { eventRewardId });
        }

        /// <summary>Receives every tier of one kind that the player may receive, in one request.</summary>
        public Task<RaidEventRewardTaskResult> BuldReceiveReward(RaidRewardType rewardType, long raidEventId)
        {
            return Receive(raidEventId, rewardType, ReadStates(raidEventId, rewardType).Where(s => s.receivable).Select(s => s.event_rward_id).ToArray());
        }

        async Task<RaidEventRewardTaskResult> Receive(long raidEventId, RaidRewardType rewardType, long[] eventRewardIds)
        {
            var data = await ApiClient.Post("raid_event/receive", new Dictionary<string, string>
            {
                { "raid_event_id", RaidService.ToText(raidEventId) },
                { "event_reward_ids", string.Join(";", eventRewardIds.Select(RaidService.ToText)) },
            });
            Refresh(GetMaster(raidEventId));
            return MakeResult(raidEventId, rewardType, data);
        }

        async Task Load(long raidEventId)
        {
            _currentRaidEventId = raidEventId;
            await ApiClient.Post("raid_event/load", new Dictionary<string, string> { { "raid_event_id", RaidService.ToText(raidEventId) } });
        }

        RaidEventRewardTaskResult MakeResult(long raidEventId, RaidRewardType rewardType, JToken answer)
        {
            var result = new RaidEventRewardTaskResult
            {
                RaidEventRewardStateList = ReadStates(raidEventId, rewardType),
                PublicScore = GetScores(raidEventId)?.GetLong("public_score") ?? 0,
                HasDoMinimalDamage = HasDoMinimalDamage(raidEventId),
            };
            if (answer != null)
            {
                result.itemReceiveState = EventService.ParseEnum<ItemReceiveState>(answer.Value<string>("item_receive_state"));
                result.RewardItems = answer["reward_items"].Children<JObject>()
                    .Select(i => new RaidRewardItem
                    {
                        item_type = (int)EventService.ParseEnum<ItemType>(i.Value<string>("item_type")),
                        item_id = i.Value<long>("item_id"),
                        quantity = i.Value<int>("quantity"),
                    })
                    .ToList();
            }
            return result;
        }

        /// <summary>
        /// The tiers of one kind of reward: personal tiers are measured by the player's score,
        /// public ones by everyone's and only once the player has dealt the least damage asked for.
        /// </summary>
        List<RaidEventRewardStateResponse> ReadStates(long raidEventId, RaidRewardType rewardType)
        {
            var received = new HashSet<long>(PlayerDataService.Instance.GetSection("raid_event_rewards").Select(r => r.GetLong("event_reward_id")));
            var isPublic = IsPublic(rewardType);
            var scores = GetScores(raidEventId);
            var score = scores?.GetLong(isPublic ? "public_score" : "private_score") ?? 0;
            return MasterData.GetRows("raid_event_reward")
                .Where(r => r.GetLong("raid_event_id") == raidEventId && EventService.ParseEnum<RaidRewardType>(r.GetString("reward_type")) == rewardType)
                .OrderBy(r => r.GetLong("required_score"))
                .Select(r =>
                {
                    var id = r.GetLong("event_reward_id");
                    return new RaidEventRewardStateResponse
                    {
                        event_rward_id = id,
                        RewardId = r.GetLong("reward_id"),
                        RewardType = rewardType,
                        RequiredScore = r.GetLong("required_score"),
                        Received = received.Contains(id),
                        receivable = !received.Contains(id) && r.GetLong("required_score") <= score && (!isPublic || HasDoMinimalDamage(raidEventId)),
                    };
                })
                .ToList();
        }

        static bool IsPublic(RaidRewardType rewardType)
        {
            return rewardType == RaidRewardType.BATTLE_PUBLIC_REWARD || rewardType == RaidRewardType.BOSS_STAGE_REWARD;
        }

        bool HasDoMinimalDamage(long raidEventId)
        {
            return (GetScores(raidEventId)?.GetLong("total_damage") ?? 0) >= GetMaster(raidEventId).GetLong("minimal_damage");
        }

        static DataRecord GetScores(long raidEventId)
        {
            return PlayerDataService.Instance.GetSection("raid_events").FirstOrDefault(r => r.GetLong("raid_event_id") == raidEventId);
        }

        static DataRecord GetMaster(long raidEventId)
        {
            return MasterData.GetRows("raid_event").First(r => r.GetLong("raid_event_id") == raidEventId);
        }

        static RaidRewardType GetRewardType(long eventRewardId)
        {
            var row = MasterData.GetRows("raid_event_reward").First(r => r.GetLong("event_reward_id") == eventRewardId);
            return EventService.ParseEnum<RaidRewardType>(row.GetString("reward_type"));
        }

        /// <summary>Fills the event's entity from the masters and the player's data, and takes its boss summoned last as current.</summary>
        RaidEventEntity Refresh(DataRecord row)
        {
            var raidEventId = row.GetLong("raid_event_id");
            RaidEventEntity raidEvent;
            if (!_raidEvents.TryGetValue(raidEventId, out raidEvent))
            {
                raidEvent = new RaidEventEntity { RaidEventId = raidEventId };
                _raidEvents[raidEventId] = raidEvent;
            }
            var held = EventService.Instance.GetEventById(row.GetLong("event_id"));
            var now = ServerClock.Now;
            raidEvent.EventId = row.GetLong("event_id");
            raidEvent.RaidEventType = EventService.ParseEnum<RaidEventType>(row.GetString("raid_event_type"));
            raidEvent.IsAgain = row.GetBool("is_again");
            raidEvent.TargetValue = row.GetLong("target_value");
            raidEvent.PrivateScore = GetScores(raidEventId)?.GetLong("private_score") ?? 0;
            raidEvent.IsActive = held != null && held.StartAt <= now && now <= held.EndAt;
            raidEvent.QuestOpenItem = EventService.MakeItem(row.GetLong("quest_open_item_id"));
            raidEvent.GatheringItem = EventService.MakeItem(row.GetLong("gathering_item_id"));
            raidEvent.NextRaidOpenRequiredQuantity = row.GetInt("open_required_quantity");

            if (raidEventId == _currentRaidEventId)
            {
                var summoned = PlayerDataService.Instance.GetSection("raid_quests")
                    .Where(r => r.GetLong("raid_event_id") == raidEventId)
                    .Select(r => r.GetLong("player_raid_id"))
                    .DefaultIfEmpty(0)
                    .Max();
                CurrentRaidEventQuest = RaidService.Instance.ReadRaidQuests().FirstOrDefault(q => q.PlayerRaidId == summoned);
            }
            return raidEvent;
        }
    }
}
