/*
 * Reads the headquarters plots from player data and the facility rows from the masters, turns them
 * into entities, decides whether a construction can start now, and posts building, finishing,
 * pulling down and reloading to the server. The class holds no state of its own beyond its single
 * instance, so every query reads the player data section or master tables again and reflects
 * whatever they hold at that moment. IsConstructable is the main gate: it looks up the
 * construction row, then checks player level and area, the per-facility count, any required
 * facility, and held materials, in that order. Lists of ids and items in master text are split on
 * ';' by Ids and Items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.HeadQuarter;
using GeServerAgent.Model.Service.Internal;
using Newtonsoft.Json.Linq;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// The headquarters: the player's plots (section head_quarter_places) and the facilities built on them.
    /// Facilities, their specs per level, what building and pulling down each level takes and
    /// gives are masters (hq_facility, hq_facility_spec, temple_bonus, hq_construction,
    /// hq_destruction); a list
    /// of items there is written "ItemType:id:count;...". Building, finishing and pulling down go
    /// to the server.
    /// </summary>
    public partial class HeadQuarterService
    {
        public static HeadQuarterService Instance { get; } = new HeadQuarterService();

        public List<HeadQuarterPlaceEntity> GetAllPlaces()
        {
            // Builds fresh entities on every call, so FindPlace, GetPlayerConstructCount,
            // GetTempleLevel and IsFacilityEnough each parse the whole section again.
            return PlayerDataService.Instance.GetSection("head_quarter_places").Select(ToPlace).ToList();
        }

        /// <summary>
        /// The state text must match a HeadQuarterPlaceState member name exactly, or Enum.Parse
        /// throws. A missing facility_id gives null, and a missing start_at or end_at gives
        /// default(DateTime).
        /// </summary>
        static HeadQuarterPlaceEntity ToPlace(DataRecord row)
        {
            return new HeadQuarterPlaceEntity
            {
                PlaceId = row.GetLong("place_id"),
                PositionX = row.GetInt("x"),
                PositionY = row.GetInt("y"),
                State = (HeadQuarterPlaceState)Enum.Parse(typeof(HeadQuarterPlaceState), row.GetString("state")),
                FacilityId = row.Has("facility_id") ? row.GetLong("facility_id") : (long?)null,
                FacilityLevel = row.GetInt("facility_level"),
                StartAt = row.Has("start_at") ? DateTime.ParseExact(row.GetString("start_at"), ServerClock.TimeFormat, CultureInfo.InvariantCulture) : default(DateTime),
                EndAt = row.Has("end_at") ? DateTime.ParseExact(row.GetString("end_at"), ServerClock.TimeFormat, CultureInfo.InvariantCulture) : default(DateTime),
            };
        }

        public HeadQuarterPlaceEntity FindPlace(int x, int y)
        {
            // Null when no plot has those coordinates; if several did, the first row in the
            // section wins.
            return GetAllPlaces().FirstOrDefault(place => place.PositionX == x && place.PositionY == y);
        }

        public HeadQuarterFacilityEntity FindFacility(long facilityId)
        {
            var row = MasterData.GetRows("hq_facility").FirstOrDefault(f => f.GetLong("facility_id") == facilityId);
            // An id absent from hq_facility gives null, which FindFacilitySpec and IsTemple both
            // treat as no facility.
            if (row == null)
            {
                return null;
            }
            return new HeadQuarterFacilityEntity
            {
                FacilityId = facilityId,
                FacilityType = (HeadQuarterFacilityType)Enum.Parse(typeof(HeadQuarterFacilityType), row.GetString("facility_type")),
                Name = row.GetString("name"),
                Description = row.GetString("description"),
                ImageResourceId = row.GetString("image_resource_id"),
                IconResourceId = row.GetString("icon_resource_id"),
                MaxLevel = row.GetInt("max_level"),
                IsStable = row.GetBool("is_stable"),
            };
        }

        /// <summary>What the facility gives at the level, with the bonuses it gives units of its attribute (master temple_bonus; none but a temple's gives any), as the level-up dialog reads every facility's spec.</summary>
        public HeadQuarterFacilitySpecEntity FindFacilitySpec(long facilityId, int level)
        {
            // Both the spec row for this exact level and the facility row must exist, or the
            // result is null.
            var row = MasterData.GetRows("hq_facility_spec").FirstOrDefault(s => s.GetLong("facility_id") == facilityId && s.GetInt("level") == level);
            var facility = FindFacility(facilityId);
            if (row == null || facility == null)
            {
                return null;
            }
            // The result is a temple spec for every facility. Without a temple_bonus row for this
            // facility and level, all four bonuses stay 0.
            var bonus = MasterData.GetRows("temple_bonus").FirstOrDefault(b => b.GetLong("facility_id") == facilityId && b.GetInt("facility_level") == level);
            var spec = new HeadQuarterTempleFacilitySpecEntity
            {
                HpBonus = bonus == null ? 0 : bonus.GetInt("hp"),
                AttackBonus = bonus == null ? 0 : bonus.GetInt("attack"),
                DefenceBonus = bonus == null ? 0 : bonus.GetInt("defense"),
                ActivityBonus = bonus == null ? 0 : bonus.GetInt("activity"),
            };
            spec.FacilityId = facilityId;
            spec.FacilityLevel = level;
            // For example, ability_ids "3;7" gives two abilities, 3 and 7, while empty text gives
            // an empty list.
            spec.Abilities = Ids(row.GetString("ability_ids")).Select(id => new HeadQuarterFacilityAbilityEntity { AbilityId = id }).ToList();
            return spec;
        }

        /// <summary>What building the facility to this level takes; null when there is no such level.</summary>
        public HeadQuarterConstructionEntity FindConstruction(long facilityId, int level)
        {
            var row = MasterData.GetRows("hq_construction").FirstOrDefault(c => c.GetLong("facility_id") == facilityId && c.GetInt("level") == level);
            return row == null ? null : ToConstruction(row);
        }

        static HeadQuarterConstructionEntity ToConstruction(DataRecord row)
        {
            return new HeadQuarterConstructionEntity
            {
                FacilityId = row.GetLong("facility_id"),
                Level = row.GetInt("level"),
                Description = row.GetString("description"),
                ConstructionTime = row.GetLong("construction_seconds"),
                RequiredAreaId = row.GetLong("required_area_id"),
                RequiredItems = Items(row.GetString("materials")),
            };
        }

        /// <summary>What pulling the facility down at this level gives back.</summary>
        public HeadQuarterDestructionEntity FindDestruction(long facilityId, int level)
        {
            // Never returns null: with no hq_destruction row, the result still carries the id and
            // level, with an empty item list.
            var row = MasterData.GetRows("hq_destruction").FirstOrDefault(d => d.GetLong("facility_id") == facilityId && d.GetInt("level") == level);
            return new HeadQuarterDestructionEntity
            {
                FacilityId = facilityId,
                Level = level,
                Items = row == null ? new List<HeadQuarterRequiredItemEntity>() : Items(row.GetString("items")),
            };
        }

        /// <summary>The facilities that can be newly built (their first level).</summary>
        public List<HeadQuarterConstructionEntity> FindNewConstructions()
        {
            // Level 1 marks a facility not yet built, so each facility with a level-1 row appears
            // once here.
            return MasterData.GetRows("hq_construction").Where(c => c.GetInt("level") == 1).Select(ToConstruction).ToList();
        }

        public int GetConstructMaxCount(long facilityId)
        {
            var row = MasterData.GetRows("hq_facility").FirstOrDefault(f => f.GetLong("facility_id") == facilityId);
            // An unknown facility gives 0, so IsAffordConstructCount is then false, because a
            // count is never below 0.
            return row == null ? 0 : row.GetInt("max_count");
        }

        /// <summary>How many of the facility the player has built or is building.</summary>
        public int GetPlayerConstructCount(long facilityId)
        {
            // Every non-Locked plot holding the facility counts, so a plot still being built uses
            // up a slot just like a finished one.
            return GetAllPlaces().Count(place => place.FacilityId == facilityId && place.State != HeadQuarterPlaceState.Locked);
        }

        public bool IsAffordConstructCount(long facilityId)
        {
            // For example, with max_count 2 and two plots holding the facility, 2 < 2 is false and
            // no new one may start.
            return GetPlayerConstructCount(facilityId) < GetConstructMaxCount(facilityId);
        }

        /// <summary>Whether the player's level reaches the one the construction asks, and the story has opened its area.</summary>
        public bool IsLevelAndQuestEnouph(HeadQuarterConstructionEntity construction)
        {
            // The required level comes from the master row, not the entity. First throws
            // InvalidOperationException if the construction has no hq_construction row.
            var row = MasterData.GetRows("hq_construction").First(c => c.GetLong("facility_id") == construction.FacilityId && c.GetInt("level") == construction.Level);
            return PlayerDataService.Instance.Core.GetInt("level") >= row.GetInt("required_player_level")
                && AreaService.Instance.IsChallengeableArea(construction.RequiredAreaId, StageDifficulty.None);
        }

        /// <summary>Whether the facility the construction asks for stands at its level or above.</summary>
        public bool IsFacilityEnough(HeadQuarterConstructionEntity construction)
        {
            var row = MasterData.GetRows("hq_construction").First(c => c.GetLong("facility_id") == construction.FacilityId && c.GetInt("level") == construction.Level);
            // A row without required_facility_id has no prerequisite.
            if (!row.Has("required_facility_id"))
            {
                return true;
            }
            // Only an Opened plot counts, so a required facility still under construction does not
            // satisfy the check, whatever its level.
            return GetAllPlaces().Any(place => place.FacilityId == row.GetLong("required_facility_id")
                && place.State == HeadQuarterPlaceState.Opened && place.FacilityLevel >= row.GetInt("required_facility_level"));
        }

        /// <summary>Whether the player holds the gold and items the construction takes.</summary>
        public bool IsMaterialEnough(HeadQuarterConstructionEntity construction)
        {
            var items = PlayerDataService.Instance.GetSection("items");
            // Money is compared with the gold figure; any other item sums every item row with that
            // id. For example, rows of 3 and 4 against 5 required gives 7 >= 5, true. An empty
            // RequiredItems list passes.
            return construction.RequiredItems.All(required => required.ItemType == ItemType.MONEY
                ? PlayerDataService.Instance.Core.GetLong("gold") >= required.Count
                : items.Where(i => i.GetLong("item_id") == required.ItemId).Sum(i => i.GetLong("count")) >= required.Count);
        }

        /// <summary>Whether the facility can be built (or raised) to this level now.</summary>
        public bool IsConstructable(long facilityId, int level)
        {
            var construction = FindConstruction(facilityId, level);
            // The checks short-circuit in this order. The count limit applies only at level 1,
            // because raising an existing facility does not add another one.
            return construction != null
                && IsLevelAndQuestEnouph(construction)
                && (level > 1 || IsAffordConstructCount(facilityId))
                && IsFacilityEnough(construction)
                && IsMaterialEnough(construction);
        }

        /// <summary>The gems that finish the wait now: one a minute begun.</summary>
        public int GetCompletionGemsCount(TimeSpan waitingTime)
        {
            // For example, 90 seconds is 1.5 minutes, which rounds up to 2 gems, and exactly 60
            // seconds gives 1. A zero or negative wait gives 0.
            return Math.Max(0, (int)Math.Ceiling(waitingTime.TotalMinutes));
        }

        /// <summary>The level of the player's temple; 0 without one.</summary>
        public int GetTempleLevel()
        {
            // The highest level among Opened temple plots. DefaultIfEmpty(0) keeps Max from
            // throwing when there are none.
            return GetAllPlaces().Where(IsTemple).Select(place => place.FacilityLevel).DefaultIfEmpty(0).Max();
        }

        bool IsTemple(HeadQuarterPlaceEntity place)
        {
            // Each plot costs a master lookup. A plot with no facility, or a facility missing from
            // the master, is not a temple.
            var facility = place.FacilityId.HasValue ? FindFacility(place.FacilityId.Value) : null;
            return facility != null && facility.FacilityType == HeadQuarterFacilityType.Temple && place.State == HeadQuarterPlaceState.Opened;
        }

        /// <summary>A player's temples, as the server tells them (the player's own or another's).</summary>
        public async Task<List<HeadQuarterPlaceEntity>> GetTempleList(long? playerId)
        {
            // playerId must hold a value, since .Value on null throws before any request is sent.
            var data = await ApiClient.Post("headquarter/temples", new Dictionary<string, string> { ["player_id"] = playerId.Value.ToString(CultureInfo.InvariantCulture) });
            // Each reply entry is taken as an Opened temple; position and times are not in the
            // reply and stay default.
            return data["temples"].Children<JObject>().Select(temple => new HeadQuarterPlaceEntity
            {
                PlaceId = temple.Value<long>("place_id"),
                State = HeadQuarterPlaceState.Opened,
                FacilityId = temple.Value<long>("facility_id"),
                FacilityLevel = temple.Value<int>("facility_level"),
            }).ToList();
        }

        public async Task ConstructFacility(long placeId, long facilityId, int level)
        {
            await ApiClient.Post("headquarter/construct", new Dictionary<string, string>
            {
                ["place_id"] = placeId.ToString(CultureInfo.InvariantCulture),
                ["facility_id"] = facilityId.ToString(CultureInfo.InvariantCulture),
                ["level"] = level.ToString(CultureInfo.InvariantCulture),
            });
        }

        /// <summary>Finishes the building on the plot; forced finishes it now for gems. False while it is not done.</summary>
        public async Task<bool> CompleteProcess(long placeId, bool forced)
        {
            // forced goes as "1" or "0", and the outcome is read from the reply's "completed"
            // field.
            var data = await ApiClient.Post("headquarter/complete", new Dictionary<string, string>
            {
                ["place_id"] = placeId.ToString(CultureInfo.InvariantCulture),
                ["forced"] = forced ? "1" : "0",
            });
            return data.Value<bool>("completed");
        }

        public async Task DestructFacility(long placeId)
        {
            await ApiClient.Post("headquarter/destruct", new Dictionary<string, string> { ["place_id"] = placeId.ToString(CultureInfo.InvariantCulture) });
        }

        /// <summary>Reloads the player's plots from the server.</summary>
        public async Task UpdatePlayerData()
        {
            await ApiClient.Post("headquarter/places");
        }

        static List<long> Ids(string text)
        {
            // For example, "12;40" gives [12, 40]. An empty piece, as from a trailing ';', makes
            // long.Parse throw.
            return string.IsNullOrEmpty(text) ? new List<long>() : text.Split(';').Select(id => long.Parse(id, CultureInfo.InvariantCulture)).ToList();
        }

        static List<HeadQuarterRequiredItemEntity> Items(string text)
        {
            // Each entry is "ItemType:id:count", for example "MONEY:0:500" for 500 gold. An entry
            // with fewer than three parts throws when indexed, and a type name outside ItemType
            // makes Enum.Parse throw.
            return string.IsNullOrEmpty(text) ? new List<HeadQuarterRequiredItemEntity>() : text.Split(';').Select(item =>
            {
                var parts = item.Split(':');
                return new HeadQuarterRequiredItemEntity
                {
                    ItemType = (ItemType)Enum.Parse(typeof(ItemType), parts[0]),
                    ItemId = long.Parse(parts[1], CultureInfo.InvariantCulture),
                    Count = int.Parse(parts[2], CultureInfo.InvariantCulture),
                };
            }).ToList();
        }
    }
}
