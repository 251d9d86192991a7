using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Fishing;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service.Internal;
using Newtonsoft.Json.Linq;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// Fishing: zones (open once the story opens their quest zone and the fishing level reaches
    /// theirs), baits and seafoods from the masters (fishing_zone, fishing_bait,
    /// fishing_seafood, fishing_event, fishing_event_reward, fishing_level, fishing_crown) and the
    /// player's sections (fishing_status, fishing_baits, fishing_seafoods). Casting, changing the
    /// zone or bait and the event ranking go to the server ("fishing/...").
    /// </summary>
    public partial class FishService
    {
        public static FishService Instance { get; } = new FishService();

        /// <summary>The player's zone, bait and fishing exp; null until the player has fished.</summary>
        public FishingStatusEntity GetFishingStatus()
        {
            var row = PlayerDataService.Instance.GetSection("fishing_status").FirstOrDefault();
            if (row == null)
            {
                return null;
            }
            return new FishingStatusEntity
            {
                FishingZoneId = row.GetLong("fishing_zone_id"),
                FishingBaitId = row.GetLong("fishing_bait_id"),
                Exp = row.GetLong("exp"),
            };
        }

        public FishingZoneEntity GetFishingZone(long fishingZoneId)
        {
            return AllZones().FirstOrDefault(zone => zone.Id == fishingZoneId);
        }

        public List<FishingZoneEntity> GetFishingZoneByAreaId(long areaId)
        {
            return AllZones().Where(zone => zone.AreaId == areaId).ToList();
        }

        /// <summary>The zones where the seafood of this item id can be caught.</summary>
        public Task<List<FishingZoneEntity>> GetFishingZones(long itemId)
        {
            var zoneIds = MasterData.GetRows("fishing_seafood").Where(row => row.GetLong("seafood_id") == itemId)
                .Select(row => row.GetLong("fishing_zone_id")).ToList();
            return Task.FromResult(AllZones().Where(zone => zoneIds.Contains(zone.Id)).ToList());
        }

        /// <summary>Every bait of the master with the quantity the player holds.</summary>
        public List<FishingBaitEntity> GetFishingBaits()
        {
            var held = PlayerDataService.Instance.GetSection("fishing_baits");
            return MasterData.GetRows("fishing_bait").Select(row => new FishingBaitEntity
            {
                Id = row.GetLong("bait_id"),
                ItemType = ItemType.FishingBait,
                Name = row.GetString("name"),
                Description = row.GetString("description"),
                ResourceId = row.GetString("resource_id"),
                Quantity = held.Where(h => h.GetLong("bait_id") == row.GetLong("bait_id")).Sum(h => h.GetInt("count")),
            }).ToList();
        }

        public FishingBaitEntity GetFishingBait(long fishingBaitId)
        {
            return GetFishingBaits().FirstOrDefault(bait => bait.Id == fishingBaitId);
        }

        /// <summary>Every seafood of the master, once each, with the player's catches.</summary>
        public Task<List<FishingSeafoodEntity>> GetFishingSeafoods()
        {
            var seafoods = MasterData.GetRows("fishing_seafood").GroupBy(row => row.GetLong("seafood_id")).Select(group => ToSeafood(group.First()));
            return Task.FromResult(seafoods.ToList());
        }

        public Task<List<FishingSeafoodEntity>> GetSeafoodsInFishingZone(long fishingZoneId)
        {
            var seafoods = MasterData.GetRows("fishing_seafood").Where(row => row.GetLong("fishing_zone_id") == fishingZoneId).Select(ToSeafood);
            return Task.FromResult(seafoods.ToList());
        }

        /// <summary>The fishing event held now on the server's clock; null when none is held.</summary>
        public Task<FishingEventEntity> GetCurrentFishEvent()
        {
            var now = ServerClock.Now;
            var fishingEvent = MasterData.GetRows("fishing_event").Select(ToEvent).FirstOrDefault(e => e.StartAt <= now && now < e.EndAt);
            return Task.FromResult(fishingEvent);
        }

        /// <summary>The ranking of the event held now, as the server ranks it; null when none is held.</summary>
        public async Task<FishingEventRankingEntity> GetCurrentFishEventRanking()
        {
            var fishingEvent = await GetCurrentFishEvent();
            if (fishingEvent == null)
            {
                return null;
            }
            var data = await ApiClient.Post("fishing/ranking", new Dictionary<string, string> { ["event_id"] = fishingEvent.EventId.ToString(CultureInfo.InvariantCulture) });
            var unit = MasterData.GetRows("fishing_event").First(row => row.GetLong("event_id") == fishingEvent.EventId).GetString("unit");
            return new FishingEventRankingEntity
            {
                EventId = fishingEvent.EventId,
                Title = fishingEvent.Title,
                Unit = string.IsNullOrEmpty(unit) ? FishingUnit.Length : (FishingUnit)Enum.Parse(typeof(FishingUnit), unit),
                MyRank = data["my_rank"] is JObject mine ? ToRanking(mine) : null,
                TopRankers = data["top_rankers"].Children<JObject>().Select(ToRanking).ToList(),
                Borders = data["borders"].Values<int>().ToList(),
                BorderScores = data["border_scores"].Values<long>().ToList(),
            };
        }

        /// <summary>The event's rewards, one entry per rank range, each with its items.</summary>
        public List<FishingEventRankingRewards> GetEventRankingRewards(long eventId)
        {
            return MasterData.GetRows("fishing_event_reward").Where(row => row.GetLong("event_id") == eventId)
                .GroupBy(row => new { From = row.GetInt("rank_from"), To = row.GetInt("rank_to") })
                .OrderBy(group => group.Key.From)
                .Select(group => new FishingEventRankingRewards
                {
                    RankFrom = group.Key.From,
                    RankTo = group.Key.To,
                    Items = group.Select(row => new BaseItemEntity
                    {
                        Id = row.GetLong("item_id"),
                        ItemType = (ItemType)Enum.Parse(typeof(ItemType), row.GetString("item_type")),
                        Name = row.GetString("name"),
                        Quantity = row.GetInt("quantity"),
                    }).ToList(),
                }).ToList();
        }

        /// <summary>The news of the best catches of the event held now (the top of its ranking).</summary>
        public async Task<List<FishingInformation>> GetFishingInformation()
        {
            var ranking = await GetCurrentFishEventRanking();
            if (ranking == null)
            {
                return new List<FishingInformation>();
            }
            return ranking.TopRankers.Select(r => new FishingInformation { Rank = r.Rank, Name = r.PlayerName, Score = r.Score, Seafood = r.SeafoodName }).ToList();
        }

        /// <summary>
        /// Casts with the bait and in the zone of the player's status. The server draws the catch,
        /// takes one bait and adds the score to the player's fishing exp; a treasure box brings its
        /// draw, and a first catch may teach a formation.
        /// </summary>
        public async Task<FishingResultEntity> CatchFish(bool isTutorial)
        {
            var data = await ApiClient.Post("fishing/catch", new Dictionary<string, string> { ["is_tutorial"] = isTutorial ? "1" : "0" });
            var state = (ItemUsageState)Enum.Parse(typeof(ItemUsageState), data.Value<string>("item_usage_state"));
            var result = new FishingResultEntity { ItemUsageState = state };
            if (data["seafood_id"] == null || data["seafood_id"].Type == JTokenType.Null)
            {
                return result;
            }
            var seafood = (await GetFishingSeafoods()).First(s => s.Id == data.Value<long>("seafood_id"));
            result.ItemType = seafood.ItemType;
            result.ItemId = seafood.Id;
            result.Name = seafood.Name;
            result.Description = seafood.Description;
            result.ResourceId = seafood.ResourceId;
            result.IsNew = data.Value<bool>("is_new");
            result.Record = data.Value<int>("size");
            result.Min = seafood.Min;
            result.Max = seafood.Max;
            result.UpdateMaxSize = data.Value<bool>("update_max_size");
            result.AcquisitionScore = data.Value<long>("acquisition_score");
            result.TotalScore = GetFishingStatus().Exp;
            result.GachaDrawResult = data["gacha_draw_result"] is JObject draw ? GachaService.ReadDrawResult(draw) : null;
            var formationId = data.Value<long?>("new_battle_formation_id");
            result.NewBattleFormation = formationId.HasValue ? BattleFormationService.Instance.GetBattleFormation(formationId.Value) : null;
            return result;
        }

        /// <summary>Sets the bait and the zone to fish in; true when the server took them.</summary>
        public async Task<bool> UpdateFishingStatus(long fishingBaitId, long fishingZoneId)
        {
            var data = await ApiClient.Post("fishing/status", new Dictionary<string, string>
            {
                ["fishing_bait_id"] = fishingBaitId.ToString(CultureInfo.InvariantCulture),
                ["fishing_zone_id"] = fishingZoneId.ToString(CultureInfo.InvariantCulture),
            });
            return data.Value<bool>("updated");
        }

        List<FishingZoneEntity> AllZones()
        {
            var status = GetFishingStatus();
            var level = FishingUtil.GetFishingLevel(status == null ? 0 : status.Exp);
            return MasterData.GetRows("fishing_zone").Select(row => new FishingZoneEntity
            {
                Id = row.GetLong("fishing_zone_id"),
                Name = row.GetString("name"),
                AreaId = row.GetLong("area_id"),
                AreaZoneId = row.GetLong("area_zone_id"),
                Chapter = row.GetLong("chapter"),
                BackgroundResourceId = row.GetString("background_resource_id"),
                IsChallengeable = level >= row.GetInt("required_fishing_level") && AreaService.Instance.IsChallengeableZone(row.GetLong("area_zone_id")),
            }).ToList();
        }

        static FishingSeafoodEntity ToSeafood(DataRecord row)
        {
            var caught = PlayerDataService.Instance.GetSection("fishing_seafoods").FirstOrDefault(s => s.GetLong("seafood_id") == row.GetLong("seafood_id"));
            return new FishingSeafoodEntity
            {
                Id = row.GetLong("seafood_id"),
                ItemType = (ItemType)Enum.Parse(typeof(ItemType), row.GetString("item_type")),
                Name = row.GetString("name"),
                Description = row.GetString("description"),
                ResourceId = row.GetString("resource_id"),
                CaughtCount = caught == null ? 0 : caught.GetInt("caught_count"),
                Min = caught == null ? 0 : caught.GetInt("min_size"),
                Max = caught == null ? 0 : caught.GetInt("max_size"),
            };
        }

        static FishingEventEntity ToEvent(DataRecord row)
        {
            return new FishingEventEntity
            {
                EventId = row.GetLong("event_id"),
                Title = row.GetString("title"),
                BannerImageResourceId = row.GetString("banner_image_resource_id"),
                StartAt = DateTime.ParseExact(row.GetString("start_at"), ServerClock.TimeFormat, CultureInfo.InvariantCulture),
                EndAt = DateTime.ParseExact(row.GetString("end_at"), ServerClock.TimeFormat, CultureInfo.InvariantCulture),
            };
        }

        static FishingRankingEntity ToRanking(JObject item)
        {
            return new FishingRankingEntity
            {
                Rank = item.Value<int>("rank"),
                PlayerId = item.Value<long>("player_id"),
                PlayerName = item.Value<string>("player_name"),
                FishingExp = item.Value<long>("fishing_exp"),
                SeafoodName = item.Value<string>("seafood_name"),
                Score = item.Value<long>("score"),
                LeaderUnitId = item.Value<long>("leader_unit_id"),
            };
        }

        /// <summary>One line of the fishing news: who caught what, and how large.</summary>
        public class FishingInformation
        {
            public long Rank { get; set; }
            public string Name { get; set; }
            public long Score { get; set; }
            public string Seafood { get; set; }
        }

        /// <summary>The rewards of one rank range of a fishing event.</summary>
        public class FishingEventRankingRewards
        {
            public int RankFrom { get; set; }
            public int RankTo { get; set; }
            public List<BaseItemEntity> Items { get; set; } = new List<BaseItemEntity>();

            /// <summary>"1" for a single rank, "4～10" for a range.</summary>
            public string GetLabel()
            {
                return RankFrom == RankTo ? RankFrom.ToString(CultureInfo.InvariantCulture) : RankFrom + "～" + RankTo;
            }
        }

        /// <summary>
        /// Fishing levels and crowns. The total exp that reaches each level is the fishing_level
        /// master (level 1 at 0 exp); the last row is the highest level. A size earns one crown for
        /// each size of the fishing_crown master it reaches. Sizes and scores are in hundredths.
        /// </summary>
        public static class FishingUtil
        {
            static List<long> LevelExps()
            {
                return MasterData.GetRows("fishing_level").OrderBy(row => row.GetInt("level")).Select(row => row.GetLong("exp")).ToList();
            }

            /// <summary>The total exp that reaches the level; the highest level's exp above it.</summary>
            public static long GetExp(long level)
            {
                var exps = LevelExps();
                if (exps.Count == 0 || level <= 1)
                {
                    return 0;
                }
                return exps[(int)Math.Min(level, exps.Count) - 1];
            }

            public static long GetFishingLevel(long exp)
            {
                var level = LevelExps().Count(required => required <= exp);
                return Math.Max(1, level);
            }

            /// <summary>The exp still needed for the next level; 0 at the highest level.</summary>
            public static long GetRequiredExpForLevelUp(long exp)
            {
                var level = GetFishingLevel(exp);
                return level >= LevelExps().Count ? 0 : GetExp(level + 1) - exp;
            }

            /// <summary>How far the exp is between its level and the next, 0 to 1 (1 at the highest level).</summary>
            public static float GetCurrnetLevelProgress(long exp)
            {
                var level = GetFishingLevel(exp);
                if (level >= LevelExps().Count)
                {
                    return 1f;
                }
                var from = GetExp(level);
                return (float)(exp - from) / (GetExp(level + 1) - from);
            }

            public static bool IsFishingLevelUp(long acquisitionScore, long totalScore)
            {
                return GetFishingLevel(totalScore - acquisitionScore) < GetFishingLevel(totalScore);
            }

            /// <summary>
            /// The exp marks the bar passes through when score is added to exp: each level's exp
            /// on the way, then the exp reached. 100 + 250 over levels at 200 and 300: 200, 300, 350.
            /// </summary>
            public static List<long> GetLevelUpSequence(long exp, long score)
            {
                var to = exp + score;
                var sequence = LevelExps().Where(required => required > exp && required <= to).ToList();
                if (sequence.Count == 0 || sequence[sequence.Count - 1] != to)
                {
                    sequence.Add(to);
                }
                return sequence;
            }

            public static int GetCrown(long size)
            {
                return MasterData.GetRows("fishing_crown").Count(row => size > 0 && row.GetLong("size") <= size);
            }

            /// <summary>The text after a ranking score in this unit.</summary>
            public static string GetFishingUnit(FishingUnit unit)
            {
                return unit == FishingUnit.Weight ? "kg" : "cm";
            }
        }
    }
}
