using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Expedition;
using GeServerAgent.Model.Entity.ViewModel.Mission;
using GeServerAgent.Model.Service.Internal;
using Newtonsoft.Json.Linq;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// Expeditions: squads of units sent to the spots of an area for a time, bringing back items
    /// and expedition points. Areas, spots, their rewards and conditions and the point rewards are
    /// masters (expedition_area, expedition_spot, expedition_spot_reward, expedition_spot_condition,
    /// expedition_point_reward, expedition_event); the player's squads, units, spot records and
    /// points are sections (expedition_status, expedition_squads, expedition_units,
    /// expedition_spots). Starting, cancelling, shortening and taking the result go to the server.
    /// </summary>
    public partial class ExpeditionService
    {
        public static ExpeditionService Instance { get; } = new ExpeditionService();

        static DataRecord Status => PlayerDataService.Instance.GetSection("expedition_status").FirstOrDefault() ?? new DataRecord(new Dictionary<string, string>());

        static DataRecord FindSpot(long spotId)
        {
            return MasterData.GetRows("expedition_spot").FirstOrDefault(row => row.GetLong("spot_id") == spotId);
        }

        static DataRecord FindSpotRecord(long spotId)
        {
            return PlayerDataService.Instance.GetSection("expedition_spots").FirstOrDefault(row => row.GetLong("spot_id") == spotId);
        }

        static List<long> Ids(string text)
        {
            return string.IsNullOrEmpty(text) ? new List<long>() : text.Split(';').Select(id => long.Parse(id, CultureInfo.InvariantCulture)).ToList();
        }

        static DateTime Time(DataRecord row, string field)
        {
            return DateTime.ParseExact(row.GetString(field), ServerClock.TimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>How many squads the player can send out.</summary>
        public int GetExpeditionSquadNum()
        {
            return Status.GetInt("squad_num");
        }

        /// <summary>The squad of this number (1 onwards) while it is out; null when it is at home.</summary>
        public ExpeditionSquadEntity GetExpeditionSquad(int squadNumber)
        {
            var row = PlayerDataService.Instance.GetSection("expedition_squads").FirstOrDefault(s => s.GetInt("squad_number") == squadNumber);
            if (row == null)
            {
                return null;
            }
            var spot = FindSpot(row.GetLong("spot_id"));
            var startAt = Time(row, "start_at");
            var endAt = Time(row, "end_at");
            return new ExpeditionSquadEntity
            {
                SquadNumber = squadNumber,
                ExpeditionAreaSpotId = row.GetLong("spot_id"),
                ExpeditionAreaSpotName = spot.GetString("name"),
                ExpeditionUnitIds = Ids(row.GetString("unit_ids")),
                ExpeditionPlayerUnitIds = Ids(row.GetString("player_unit_ids")),
                RequiredTime = (long)(endAt - startAt).TotalSeconds,
                RemainingTime = endAt > ServerClock.Now ? endAt - ServerClock.Now : TimeSpan.Zero,
                IsShortening = row.GetBool("is_shortening"),
                AddExpeditionPoint = spot.GetLong("point"),
            };
        }

        /// <summary>The squads that are out.</summary>
        public List<ExpeditionSquadEntity> GetExpeditionsortieSquadNum()
        {
            return PlayerDataService.Instance.GetSection("expedition_squads").Select(row => GetExpeditionSquad(row.GetInt("squad_number"))).ToList();
        }

        /// <summary>Whether a squad has come back and waits for its result to be taken.</summary>
        public bool GetCompleteExpedition()
        {
            return GetExpeditionsortieSquadNum().Any(squad => squad.RemainingTime <= TimeSpan.Zero);
        }

        /// <summary>Whether the expedition screen is open to the player: some area is unlocked.</summary>
        public bool GetIsShowExpeditionScene()
        {
            return GetEffectiveAreas().Any(area => !area.IsLock);
        }

        /// <summary>Every unit that has been on an expedition today, with the progress of the squad it is out with.</summary>
        public List<ExpeditionUnit> GetAllExpditionSquad()
        {
            return PlayerDataService.Instance.GetSection("expedition_units").Select(row => new ExpeditionUnit
            {
                UnitId = row.GetLong("unit_id"),
                PlayerUnitId = row.Has("player_unit_id") ? row.GetLong("player_unit_id") : (long?)null,
                PlayerExpeditionProgressId = row.Has("progress_id") ? row.GetLong("progress_id") : (long?)null,
                IsBonus = row.GetBool("is_bonus"),
            }).ToList();
        }

        /// <summary>Whether the unit is one of today's bonus units, which keep their bonus however often they go.</summary>
        public bool IsDailyBonusUnit(ExpeditionUnit unit)
        {
            return unit != null && Ids(Status.GetString("daily_bonus_unit_ids")).Contains(unit.UnitId);
        }

        /// <summary>Whether a squad is out at this spot.</summary>
        public static bool IsExpeditionNow(long spotId)
        {
            return PlayerDataService.Instance.GetSection("expedition_squads").Any(row => row.GetLong("spot_id") == spotId);
        }

        /// <summary>
        /// The expedition points, the points still needed for the next point reward and how far
        /// they are from the reward before it to that one (0 and full once all are reached).
        /// </summary>
        public PreExpeditionEntity GetPreExPeditionInfo()
        {
            var point = Status.GetLong("point");
            var next = NextPointReward(point);
            var required = next == null ? 0 : next.GetLong("required_point") - point;
            var span = next == null ? 0 : ToPointReward(next).RequiredPoint;
            return new PreExpeditionEntity
            {
                Point = point,
                RequiredPoint = required,
                ProgressRate = span <= 0 ? 1f : 1f - (float)required / span,
            };
        }

        /// <summary>
        /// The first point reward the player's points have not reached, with the points still
        /// needed for it as its RequiredPoint, as the result panel counts on from it; once all
        /// are reached, the last one, its points from the one before.
        /// </summary>
        public ExpeditionPointRewardEntity CurrentRewardInfo()
        {
            var point = Status.GetLong("point");
            var next = NextPointReward(point);
            var row = next ?? MasterData.GetRows("expedition_point_reward").OrderBy(r => r.GetLong("required_point")).LastOrDefault();
            var reward = row == null ? null : ToPointReward(row);
            if (next != null)
            {
                reward.RequiredPoint = next.GetLong("required_point") - point;
            }
            return reward;
        }

        static DataRecord NextPointReward(long point)
        {
            return MasterData.GetRows("expedition_point_reward").Where(r => r.GetLong("required_point") > point).OrderBy(r => r.GetLong("required_point")).FirstOrDefault();
        }

        public ExpeditionPointRewardEntity GetReweardInfo(long rewardId)
        {
            var row = MasterData.GetRows("expedition_point_reward").FirstOrDefault(r => r.GetLong("reward_id") == rewardId);
            return row == null ? null : ToPointReward(row);
        }

        /// <summary>A point reward; its RequiredPoint counts the points from the reward before it, as the result panel adds them up.</summary>
        static ExpeditionPointRewardEntity ToPointReward(DataRecord row)
        {
            var required = row.GetLong("required_point");
            return new ExpeditionPointRewardEntity
            {
                ID = row.GetLong("reward_id"),
                NextRewardID = row.GetLong("next_reward_id"),
                RequiredPoint = required - MasterData.GetRows("expedition_point_reward").Select(r => r.GetLong("required_point")).Where(p => p < required).DefaultIfEmpty(0).Max(),
                ItemType = (ItemType)Enum.Parse(typeof(ItemType), row.GetString("item_type")),
                SubID = row.GetLong("sub_id"),
                Quantity = row.GetInt("quantity"),
            };
        }

        /// <summary>The event shown on the expedition screen: the expedition event held now, if any.</summary>
        public long? GetExpeditionDisplayEventID()
        {
            var now = ServerClock.Now;
            var row = MasterData.GetRows("expedition_event").FirstOrDefault(e => Time(e, "start_at") <= now && now < Time(e, "end_at"));
            return row == null ? (long?)null : row.GetLong("event_id");
        }

        /// <summary>The missions that release the area (or the spot) and how far the player is with each.</summary>
        public Task<List<MissionEntity>> GetMissionsByAreaOrSpot(long? areaId, long? spotId)
        {
            var row = areaId.HasValue
                ? MasterData.GetRows("expedition_area").FirstOrDefault(a => a.GetLong("area_id") == areaId.Value)
                : FindSpot(spotId.Value);
            return Task.FromResult(ReleaseMissions(row));
        }

        static List<MissionEntity> ReleaseMissions(DataRecord row)
        {
            var ids = row == null ? new List<long>() : Ids(row.GetString("release_mission_ids"));
            var progress = PlayerDataService.Instance.GetSection("missions");
            return MasterData.GetRows("mission").Where(m => ids.Contains(m.GetLong("mission_id"))).Select(m =>
            {
                var mine = progress.FirstOrDefault(p => p.GetLong("mission_id") == m.GetLong("mission_id"));
                return new MissionEntity
                {
                    MissionId = m.GetLong("mission_id"),
                    Name = m.GetString("name"),
                    Progresss = mine == null ? 0 : mine.GetLong("progress"),
                    MaxProgress = m.GetLong("max_progress"),
                };
            }).ToList();
        }

        static bool IsReleased(DataRecord row)
        {
            return ReleaseMissions(row).All(m => m.Progresss >= m.MaxProgress);
        }

        /// <summary>The areas whose expeditions are held, each locked until its release missions are done.</summary>
        public List<ExpeditionArea> GetEffectiveAreas()
        {
            return MasterData.GetRows("expedition_area").Select(row =>
            {
                var isLock = !IsReleased(row);
                var spots = MasterData.GetRows("expedition_spot").Where(s => s.GetLong("area_id") == row.GetLong("area_id"));
                return new ExpeditionArea
                {
                    Id = row.GetLong("area_id"),
                    AreaName = row.GetString("name"),
                    Resource = row.GetString("resource"),
                    IsLock = isLock,
                    IsNew = !isLock && !spots.Any(s => FindSpotRecord(s.GetLong("spot_id")) != null),
                };
            }).ToList();
        }

        public AreaInfoForQuestView GetAreaInfoForQuest(long areaId)
        {
            var row = MasterData.GetRows("expedition_area").First(a => a.GetLong("area_id") == areaId);
            return new AreaInfoForQuestView
            {
                AreaId = areaId,
                AreaName = row.GetString("name"),
                IconResourceSetDirectory = row.GetString("icon_resource_set_directory"),
                BackgroundResourceId = row.GetString("background_resource_id"),
            };
        }

        /// <summary>
        /// The area's spots by id in page order, placed on a map page of the size given: a spot's
        /// x and y in the master are fractions of its page, and the pages from secondPage on lie
        /// to the right of the first.
        /// </summary>
        public IReadOnlyDictionary<long, MapSpot> GetSpots(long areaId, float pageWidth, float pageHeight, int secondPage)
        {
            var spots = new Dictionary<long, MapSpot>();
            foreach (var row in MasterData.GetRows("expedition_spot").Where(s => s.GetLong("area_id") == areaId).OrderBy(s => s.GetInt("page_number")).ThenBy(s => s.GetLong("spot_id")))
            {
                var page = row.GetInt("page_number");
                spots[row.GetLong("spot_id")] = new MapSpot
                {
                    PageNumber = page,
                    CoodinateOnMapX = (row.GetFloat("x") + (page >= secondPage ? page - 1 : 0)) * pageWidth,
                    CoodinateOnMapY = row.GetFloat("y") * pageHeight,
                    Connect1List = Ids(row.GetString("connect1")),
                    Connect2List = Ids(row.GetString("connect2")),
                };
            }
            return spots;
        }

        /// <summary>A spot as its map node shows it: lock, newness and how many challenges are left.</summary>
        public MapQuest GetMapQuestInfo(long spotId)
        {
            var spot = FindSpot(spotId);
            var record = FindSpotRecord(spotId);
            var isLock = !IsReleased(spot);
            var limit = spot.Has("limit_count") ? spot.GetInt("limit_count") : (int?)null;
            return new MapQuest
            {
                QuestName = spot.GetString("name"),
                FrameType = (ExpeditionIconFrameType)Enum.Parse(typeof(ExpeditionIconFrameType), spot.GetString("frame_type")),
                IconResouce = spot.GetString("icon_resource"),
                ResetType = (CountResetType)Enum.Parse(typeof(CountResetType), spot.GetString("reset_type")),
                LimitCount = limit,
                RemainingCount = limit.HasValue ? Math.Max(0, limit.Value - (record == null ? 0 : record.GetInt("challenge_count"))) : 0,
                IsLock = isLock,
                IsNew = !isLock && record == null,
            };
        }

        /// <summary>How often squads came back from the spot with a great success or better, and with a super success.</summary>
        public SpotClearCount GetSpotClearCount(long spotId)
        {
            var record = FindSpotRecord(spotId);
            return new SpotClearCount
            {
                GreatSuccessCount = record == null ? 0 : record.GetInt("great_count"),
                SuperSuccessCount = record == null ? 0 : record.GetInt("super_count"),
            };
        }

        public string GetSquadDisplayBg(long spotId)
        {
            return FindSpot(spotId).GetString("display_bg");
        }

        public ExpeditionQuestInfoEntity GetExpeditionQuestInfo(long spotId)
        {
            var spot = FindSpot(spotId);
            var info = new ExpeditionQuestInfoEntity
            {
                ExpeditionAreaSpotID = spotId,
                ExpeditionAreaSpotName = spot.GetString("name"),
                RequiredTime = TimeSpan.FromMinutes(spot.GetInt("required_minutes")),
                RequiredGold = spot.GetLong("required_gold"),
                // Both item slots are always filled: an empty one holds the master's item 0 (no
                // item, without an image), which the unit select panel leaves out.
                RequiredItemType1 = ItemType.Item,
                Quantity1 = 0,
                RequiredItemType2 = ItemType.Item,
                Quantity2 = 0,
            };
            if (spot.Has("required_item_type"))
            {
                info.RequiredItemType1 = (ItemType)Enum.Parse(typeof(ItemType), spot.GetString("required_item_type"));
                info.SubId1 = spot.GetLong("required_item_id");
                info.Quantity1 = spot.GetInt("required_item_quantity");
            }
            info.Condition = MasterData.GetRows("expedition_spot_condition").Where(c => c.GetLong("spot_id") == spotId).Select(c => new ExpeditionAreaSpotTaskConditionEntity
            {
                ConditionCategory = (ExpeditionTaskConditionCategory)Enum.Parse(typeof(ExpeditionTaskConditionCategory), c.GetString("category")),
                TaskConditionType = (ExpeditionTaskConditionType)Enum.Parse(typeof(ExpeditionTaskConditionType), c.GetString("condition_type")),
                QuantityCompareType = c.Has("compare") ? (QuantityCompareType)Enum.Parse(typeof(QuantityCompareType), c.GetString("compare")) : (QuantityCompareType?)null,
                Quantity = c.Has("quantity") ? c.GetInt("quantity") : (int?)null,
                ConditionValue1 = c.GetString("value1"),
                ConditionValue2 = c.GetString("value2"),
                Description = c.GetString("description"),
            }).ToList();
            info.Reward = MasterData.GetRows("expedition_spot_reward").Where(r => r.GetLong("spot_id") == spotId).Select(r => new ExpeditionAreaSpotRewardsEntity
            {
                RewardType = (ExpeditionAreaSpotRewardType)Enum.Parse(typeof(ExpeditionAreaSpotRewardType), r.GetString("reward_type")),
                ItemType = (ItemType)Enum.Parse(typeof(ItemType), r.GetString("item_type")),
                ItemID = r.GetLong("item_id"),
                Quantity = r.GetInt("quantity"),
            }).ToList();
            return info;
        }

        /// <summary>Whether a squad can be sent to the spot now: it is released and has challenges left.</summary>
        public Task<bool> CanChallengeSpotAsync(long spotId)
        {
            var spot = FindSpot(spotId);
            if (spot == null)
            {
                return Task.FromResult(false);
            }
            var quest = GetMapQuestInfo(spotId);
            return Task.FromResult(!quest.IsLock && (quest.LimitCount == null || quest.RemainingCount > 0));
        }

        /// <summary>Refreshes the player's expedition data from the server (which resets the day's counts).</summary>
        public async Task ExpeditionCheckOpen()
        {
            await ApiClient.Post("expedition/check_open");
        }

        public async Task ExpeditionStart(long spotId, int squadNumber, List<long> playerUnitIds, long? mealId, int mealQuantity)
        {
            await ApiClient.Post("expedition/start", new Dictionary<string, string>
            {
                ["spot_id"] = spotId.ToString(CultureInfo.InvariantCulture),
                ["squad_number"] = squadNumber.ToString(CultureInfo.InvariantCulture),
                ["player_unit_ids"] = string.Join(";", playerUnitIds),
                ["meal_id"] = mealId.HasValue ? mealId.Value.ToString(CultureInfo.InvariantCulture) : string.Empty,
                ["meal_quantity"] = mealQuantity.ToString(CultureInfo.InvariantCulture),
            });
        }

        public async Task ExpeditionCancel(int squadNumber)
        {
            await ApiClient.Post("expedition/cancel", SquadParameter(squadNumber));
        }

        /// <summary>Brings the squad back at once for gems (one a minute left).</summary>
        public async Task ExpeditionShortening(int squadNumber)
        {
            await ApiClient.Post("expedition/shortening", SquadParameter(squadNumber));
        }

        /// <summary>Takes the result of a squad that came back: its success, the items and the points.</summary>
        public async Task<ExpeditionResultEntity> ExpeditionResult(int squadNumber)
        {
            var data = await ApiClient.Post("expedition/result", SquadParameter(squadNumber));
            return new ExpeditionResultEntity
            {
                ExpeditionSquadNum = squadNumber,
                SuccessType = (ExpeditionSuccessType)Enum.Parse(typeof(ExpeditionSuccessType), data.Value<string>("success_type")),
                ResultItem = data["items"].Children<JObject>().Select(item => new ExpeditionResultItemEntity
                {
                    ItemType = (ItemType)Enum.Parse(typeof(ItemType), item.Value<string>("item_type")),
                    SubID = item.Value<long>("item_id"),
                    Quantity = item.Value<int>("quantity"),
                    IsBonus = item.Value<bool>("is_bonus"),
                }).ToList(),
                mealID = data.Value<long?>("meal_id"),
                mealQuantity = data.Value<int?>("meal_quantity"),
            };
        }

        static Dictionary<string, string> SquadParameter(int squadNumber)
        {
            return new Dictionary<string, string> { ["squad_number"] = squadNumber.ToString(CultureInfo.InvariantCulture) };
        }

        /// <summary>A unit that went on an expedition today.</summary>
        public class ExpeditionUnit
        {
            public long UnitId { get; set; }
            public long? PlayerUnitId { get; set; }
            /// <summary>The progress of the squad it is out with; null once it is back.</summary>
            public long? PlayerExpeditionProgressId { get; set; }
            /// <summary>Whether its next expedition still earns the unit's bonus.</summary>
            public bool IsBonus { get; set; }
        }

        /// <summary>An expedition area as the area list shows it.</summary>
        public class ExpeditionArea
        {
            public long Id { get; set; }
            public string AreaName { get; set; }
            public string Resource { get; set; }
            public bool IsLock { get; set; }
            public bool IsNew { get; set; }
        }

        /// <summary>An expedition area as its quest map shows it.</summary>
        public class AreaInfoForQuestView
        {
            public long AreaId { get; set; }
            public string AreaName { get; set; }
            public string IconResourceSetDirectory { get; set; }
            public string BackgroundResourceId { get; set; }
        }

        /// <summary>The successful returns from a spot.</summary>
        public class SpotClearCount
        {
            /// <summary>Great successes and better.</summary>
            public int GreatSuccessCount { get; set; }
            public int SuperSuccessCount { get; set; }
        }

        /// <summary>A spot on the quest map: its page, place and the spots it joins.</summary>
        public class MapSpot
        {
            public int PageNumber { get; set; }
            public float CoodinateOnMapX { get; set; }
            public float CoodinateOnMapY { get; set; }
            public List<long> Connect1List { get; set; } = new List<long>();
            public List<long> Connect2List { get; set; } = new List<long>();
        }

        /// <summary>A spot's node on the quest map.</summary>
        public class MapQuest
        {
            public string QuestName { get; set; }
            public ExpeditionIconFrameType FrameType { get; set; }
            public string IconResouce { get; set; }
            public CountResetType ResetType { get; set; }
            public int? LimitCount { get; set; }
            public int RemainingCount { get; set; }
            public bool IsLock { get; set; }
            public bool IsNew { get; set; }
        }
    }
}
