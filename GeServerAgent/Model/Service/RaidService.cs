using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Entity.ViewModel.Raid;
using GeServerAgent.Model.Service.ApiTask.Raid;
using GeServerAgent.Model.Service.Internal;
using GeServerAgent.Model.Service.Internal.Context;
using GeServerAgent.Security;
using Newtonsoft.Json.Linq;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// Raids and the raid bosses the player found, summoned or fought.
    ///
    /// Masters: "raid" (raid_id, name, banner_resource_id, priority, start_at, end_at),
    /// "raid_quest" (raid_quest_id, raid_id, boss_id, boss_name, boss_unit_type, resource_id,
    /// rarity, level, weak_attribute, enemy_max_hp, time_limit_minutes, expire_minutes,
    /// limitation_turn, less_use_point, relief_permit_type) and "raid_reward" (raid_quest_id,
    /// reward_type, item_type, item_id, quantity). The player's section "raid_quests"
    /// (player_raid_id, raid_quest_id, state, dealt_damage, finished_at, is_own, is_friend_rescue,
    /// is_relief_quest, is_relief_requested, raid_event_id) holds the bosses; the server sends it
    /// with each raid answer.
    /// </summary>
    public partial class RaidService
    {
        public static RaidService Instance { get; } = new RaidService();

        /// <summary>The raid battle in progress.</summary>
        public class RaidBattle
        {
            /// <summary>The boss being fought; null when no raid battle is in progress.</summary>
            public RaidQuestEntity RaidQuest { get; set; }
            /// <summary>Turns the squad has left: the limit of a raid limited by turns, else one, the turn under way.</summary>
            public int? SquadRemainingTurn => RaidQuest?.LimitationTurn ?? 1;
        }

        /// <summary>
        /// The bosses as entities, one per player_raid_id, kept across reads: the screens count
        /// their time down on the entities themselves.
        /// </summary>
        readonly Dictionary<long, RaidQuestEntity> _raidQuests = new Dictionary<long, RaidQuestEntity>();

        bool _loaded;

        public RaidBattle Raid { get; } = new RaidBattle();

        RaidService()
        {
            RaidQuestEntity.ReliefRequester = RequestRelief;
        }

        /// <summary>Whether the raid battle in progress is limited by turns.</summary>
        public bool IsLimitedRaid()
        {
            return Raid.RaidQuest != null && Raid.RaidQuest.LimitationTurn.HasValue;
        }

        public RaidEntity GetRaid(long raidId)
        {
            var row = MasterData.GetRows("raid").FirstOrDefault(r => r.GetLong("raid_id") == raidId);
            return row == null ? null : MakeRaid(row);
        }

        /// <summary>The raids held now.</summary>
        public List<RaidEntity> GetActiveRaids()
        {
            var now = ServerClock.Now;
            return MasterData.GetRows("raid")
                .Where(r => EventService.ReadTime(r, "start_at") <= now && now <= EventService.ReadTime(r, "end_at"))
                .Select(MakeRaid)
                .ToList();
        }

        /// <summary>The bosses there to be fought: found or summoned, alive and with time left.</summary>
        public List<RaidQuestEntity> GetRaidQuestAppearingList()
        {
            return ReadRaidQuests().Where(IsAppearing).ToList();
        }

        public List<RaidQuestEntity> GetRaidQuestAppearingListByRaidId(long raidId)
        {
            return GetRaidQuestAppearingList().Where(q => q.RaidId == raidId).ToList();
        }

        /// <summary>The bosses the player may summon in a raid.</summary>
        public List<RaidQuestEntity> GetRaidQuestSummonListByRaidId(long raidId)
        {
            return ReadRaidQuests().Where(q => q.RaidId == raidId && q.State == RaidQuestStateType.Summoning).ToList();
        }

        /// <summary>Asks the server for the player's bosses, unless they were loaded already and no refresh is asked for.</summary>
        public async Task UpdateRaidQuestAppearings(bool refresh = true)
        {
            if (refresh || !_loaded)
            {
                await ApiClient.Post("raid/load");
                _loaded = true;
            }
        }

        /// <summary>Whether a boss is there to be fought, by the server's latest answer.</summary>
        public async Task<bool> ExistActiveQuest()
        {
            await UpdateRaidQuestAppearings();
            return GetRaidQuestAppearingList().Any();
        }

        /// <summary>The bosses of a raid that the player has fought to the end, latest first.</summary>
        public async Task<List<RaidQuestEntity>> LoadRaidQuestHistories(long raidId)
        {
            await UpdateRaidQuestAppearings();
            return ReadRaidQuests()
                .Where(q => q.RaidId == raidId && (q.State == RaidQuestStateType.Win || q.State == RaidQuestStateType.Lose || q.State == RaidQuestStateType.Clear))
                .OrderByDescending(q => q.FinishedAt)
                .ToList();
        }

        /// <summary>The players who fought a boss, with the damage each dealt, most first.</summary>
        public async Task<List<RaidJoinMemberEntity>> LoadRaidQuestJoins(long playerRaidId)
        {
            var data = await ApiClient.Post("raid/joins", new Dictionary<string, string> { { "player_raid_id", ToText(playerRaidId) } });
            return data["members"].Children<JObject>()
                .Select(m => new RaidJoinMemberEntity
                {
                    PlayerId = m.Value<long>("player_id"),
                    FriendId = m.Value<long>("player_id"),
                    Name = m.Value<string>("name"),
                    PlayerLevel = m.Value<int>("level"),
                    UnitId = m.Value<long>("unit_id"),
                    PlayerUnitId = m.Value<long>("player_unit_id"),
                    Damage = m.Value<long>("damage"),
                    IsOwn = m.Value<int>("is_own") == 1,
                    IsFriend = m.Value<int>("is_friend") == 1,
                    IsFriendRequestable = m.Value<int>("is_friend") != 1 && m.Value<long>("player_id") != PlayerDataService.Instance.Core.GetLong("player_id"),
                })
                .OrderByDescending(m => m.Damage)
                .ToList();
        }

        /// <summary>The rewards a boss can give, by kind.</summary>
        public Task<RaidRewardResult> GetRaidRewardList(long raidQuestId)
        {
            var quest = MasterData.GetRows("raid_quest").FirstOrDefault(r => r.GetLong("raid_quest_id") == raidQuestId);
            var result = new RaidRewardResult { BossName = quest?.GetString("boss_name") };
            foreach (var row in MasterData.GetRows("raid_reward").Where(r => r.GetLong("raid_quest_id") == raidQuestId))
            {
                var item = EventService.MakeItem(row.GetLong("item_id"));
                item.ItemType = EventService.ParseEnum<ItemType>(row.GetString("item_type"));
                item.Quantity = row.GetInt("quantity");
                AddReward(result, EventService.ParseEnum<RaidRewardType>(row.GetString("reward_type")), item);
            }
            return Task.FromResult(result);
        }

        /// <summary>
        /// Starts a battle with a boss, spending raid points and taking the dish along. Unless the
        /// server refuses (the boss is defeated or gone), the boss becomes the raid battle in progress.
        /// </summary>
        public async Task<RaidBattleStartResult> StartRaidBattle(RaidQuestEntity raidQuest, int usePoint, int partyNumber, MealEntity meal, RaidReliefType? reliefType)
        {
            var parameters = new Dictionary<string, string>
            {
                { "player_raid_id", ToText(raidQuest.PlayerRaidId) },
                { "use_point", ToText(usePoint) },
                { "party_number", ToText(partyNumber) },
            };
            if (meal != null)
            {
                parameters["meal_item_id"] = ToText(meal.Item.Id);
            }
            if (reliefType.HasValue)
            {
                parameters["relief_type"] = reliefType.Value.ToString();
            }
            var data = await ApiClient.Post("raid/start", parameters);
            var result = new RaidBattleStartResult
            {
                State = EventService.ParseEnum<RaidBattleStartState>(data.Value<string>("state")),
                ExistActiveRaid = GetRaidQuestAppearingList().Any(q => q.PlayerRaidId != raidQuest.PlayerRaidId),
            };
            if (result.State == RaidBattleStartState.Started)
            {
                if (meal != null)
                {
                    meal.Item.Quantity = EventService.MakeItem(meal.Item.Id).Quantity;
                }
                Raid.RaidQuest = ReadRaidQuests().FirstOrDefault(q => q.PlayerRaidId == raidQuest.PlayerRaidId);
                // The raid is now the quest under way: the battle screens read its type and its squad from there.
                var previous = QuestService.Instance.Context;
                QuestService.Instance.Context = new QuestContext
                {
                    QuestType = QuestType.Raid,
                    QuestName = raidQuest.BossName,
                    PartyNo = partyNumber,
                    BattleAuto = previous.BattleAuto,
                    BattleAutoBurst = previous.BattleAutoBurst,
                    BattleAutoGuardian = previous.BattleAutoGuardian,
                    BattleAutoMenu = previous.BattleAutoMenu,
                    BattleSpeed = previous.BattleSpeed,
                    BattleMapSpeed = previous.BattleMapSpeed,
                    Stage = new QuestStageContext { CurrentMap = BattleMapService.Instance.MakeMap(new QuestStageEntity(), new JArray(data["squad"])) },
                };
                BattleService.Instance.Open(null, data["battle"] as JObject, QuestService.Instance.Context.Squads.FirstOrDefault()?.Entity);
            }
            return result;
        }

        /// <summary>Reports the end of the raid battle in progress and reads what the boss gave.</summary>
        public async Task<RaidRewardResult> EndRaidBattle()
        {
            var playerRaidId = Raid.RaidQuest.PlayerRaidId;
            var data = await ApiClient.Post("raid/end", new Dictionary<string, string> { { "player_raid_id", ToText(playerRaidId) } });
            Raid.RaidQuest = null;
            var result = new RaidRewardResult
            {
                PlayerRaidId = playerRaidId,
                BossName = data.Value<string>("boss_name"),
                PlayerName = data.Value<string>("player_name"),
                ItemReceiveState = EventService.ParseEnum<ItemReceiveState>(data.Value<string>("item_receive_state")),
            };
            foreach (var reward in data["rewards"].Children<JObject>())
            {
                var item = EventService.MakeItem(reward.Value<long>("item_id"));
                item.ItemType = EventService.ParseEnum<ItemType>(reward.Value<string>("item_type"));
                item.Quantity = reward.Value<int>("quantity");
                AddReward(result, EventService.ParseEnum<RaidRewardType>(reward.Value<string>("reward_type")), item);
            }
            return result;
        }

        /// <summary>Leaves the raid battle in progress; the boss stays for a later battle.</summary>
        public async Task WithdrawalRaidBattle()
        {
            await ApiClient.Post("raid/withdraw", new Dictionary<string, string> { { "player_raid_id", ToText(Raid.RaidQuest.PlayerRaidId) } });
            Raid.RaidQuest = null;
        }

        async Task RequestRelief(RaidQuestEntity raidQuest, RaidReliefType reliefType)
        {
            await ApiClient.Post("raid/relief", new Dictionary<string, string>
            {
                { "player_raid_id", ToText(raidQuest.PlayerRaidId) },
                { "relief_type", reliefType.ToString() },
            });
        }

        /// <summary>The player's bosses as the server last sent them, each kept as one entity.</summary>
        internal List<RaidQuestEntity> ReadRaidQuests()
        {
            var quests = new List<RaidQuestEntity>();
            foreach (var row in PlayerDataService.Instance.GetSection("raid_quests"))
            {
                var master = MasterData.GetRows("raid_quest").FirstOrDefault(r => r.GetLong("raid_quest_id") == row.GetLong("raid_quest_id"));
                if (master == null)
                {
                    continue;
                }
                RaidQuestEntity quest;
                if (!_raidQuests.TryGetValue(row.GetLong("player_raid_id"), out quest))
                {
                    quest = new RaidQuestEntity { PlayerRaidId = row.GetLong("player_raid_id") };
                    _raidQuests[quest.PlayerRaidId] = quest;
                }
                Fill(quest, row, master);
                quests.Add(quest);
            }
            return quests;
        }

        static bool IsAppearing(RaidQuestEntity quest)
        {
            return (quest.State == RaidQuestStateType.Call || quest.State == RaidQuestStateType.Challenging)
                && quest.DealtDamage < quest.EnemyMaxHp && ServerClock.Now < quest.FinishedAt;
        }

        static void Fill(RaidQuestEntity quest, DataRecord row, DataRecord master)
        {
            quest.RaidQuestId = master.GetLong("raid_quest_id");
            quest.RaidId = master.GetLong("raid_id");
            quest.Raid = Instance.GetRaid(quest.RaidId);
            quest.State = EventService.ParseEnum<RaidQuestStateType>(row.GetString("state"));
            quest.BossId = master.GetLong("boss_id");
            quest.BossName = master.GetString("boss_name");
            quest.BossUnitType = EventService.ParseEnum<UnitType>(master.GetString("boss_unit_type"));
            quest.ResourceId = master.GetString("resource_id");
            quest.Rarity = EventService.ParseEnum<Rarity>(master.GetString("rarity"));
            quest.Level = master.GetLong("level");
            quest.WeakAttribute = EventService.ParseEnum<BattleAttribute>(master.GetString("weak_attribute"));
            quest.EnemyMaxHp = master.GetLong("enemy_max_hp");
            quest.DealtDamage = row.GetLong("dealt_damage");
            quest.LimitationTurn = master.Has("limitation_turn") ? master.GetInt("limitation_turn") : (int?)null;
            quest.LessUsePoint = master.GetBool("less_use_point");
            quest.ReliefPermitType = EventService.ParseEnum<RaidReliefPermitType>(master.GetString("relief_permit_type"));
            quest.IsChallengingQuest = quest.State == RaidQuestStateType.Challenging;
            quest.IsFriendRescue = row.GetBool("is_friend_rescue");
            quest.IsReliefQuest = row.GetBool("is_relief_quest");
            quest.IsReliefRequested = row.GetBool("is_relief_requested");
            quest.IsUnSummonQuest = quest.State == RaidQuestStateType.Summoning;
            quest.ExpireMinutes = quest.IsUnSummonQuest ? new SecretInt(master.GetInt("expire_minutes")) : null;
            quest.FinishedAt = row.Has("finished_at") ? EventService.ReadTime(row, "finished_at") : ServerClock.Now.AddMinutes(master.GetInt("time_limit_minutes"));
            quest.TimeLimit = Math.Max(0, (int)(quest.FinishedAt - ServerClock.Now).TotalSeconds);
        }

        static RaidEntity MakeRaid(DataRecord row)
        {
            return new RaidEntity
            {
                Id = row.GetLong("raid_id"),
                RaidName = row.GetString("name"),
                BannerResourceId = row.GetString("banner_resource_id"),
                Priority = row.GetInt("priority"),
            };
        }

        static void AddReward(RaidRewardResult result, RaidRewardType type, BaseItemEntity item)
        {
            List<BaseItemEntity> items;
            if (!result.Rewards.TryGetValue(type, out items))
            {
                items = new List<BaseItemEntity>();
                result.Rewards[type] = items;
            }
            items.Add(item);
        }

        internal static string ToText(long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
