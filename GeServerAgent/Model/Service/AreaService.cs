/*
 * Builds the story map from master data on every query: areas come from the "area" master in
 * sort_order, and each area's zones come from its main quests, one zone per difficulty found among
 * a quest's stages. Whether a zone is open follows from its stages' IsChallengeable flags, so
 * every area and zone query ends in MakeZones and QuestData. No result is kept between calls; each
 * query rebuilds the entities.
 */
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Core;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Area;
using GeServerAgent.Model.Service.Internal;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// The story map: its areas ("area" master) and their zones (the story quests of the "quest"
    /// master, one zone per difficulty its stages have), open as far as the player has cleared.
    /// </summary>
    public partial class AreaService
    {
        public static AreaService Instance { get; } = new AreaService();

        public IEnumerable<AreaEntity> GetAllAreas() =>
            MasterData.GetRows("area").OrderBy(a => a.GetInt("sort_order")).Select(MakeArea).ToList();

        /// <summary>
        /// Builds every area with all its zones just to pick one; null for an unknown id.
        /// </summary>
        public AreaEntity GetArea(long areaId) => GetAllAreas().FirstOrDefault(a => a.Id == areaId);

        /// <summary>The areas with an open zone of the difficulty (any difficulty for None).</summary>
        public IEnumerable<AreaEntity> GetChallengeableAreas(StageDifficulty difficulty) =>
            GetAllAreas().Where(a => a.Zones.Any(z => IsOf(z, difficulty) && z.IsChallengeable)).ToList();

        public bool IsChallengeableArea(long areaId, StageDifficulty difficulty) =>
            GetChallengeableAreas(difficulty).Any(a => a.Id == areaId);

        /// <summary>
        /// A quest with stages of several difficulties yields several zones sharing this id, so
        /// this returns the first of them, the difficulty that appears first among its stages.
        /// </summary>
        public AreaZoneEntity GetZone(long zoneId) => AllZones().FirstOrDefault(z => z.ZoneId == zoneId);

        public bool IsChallengeableZone(long zoneId, StageDifficulty difficulty = StageDifficulty.None) =>
            AllZones().Any(z => z.ZoneId == zoneId && IsOf(z, difficulty) && z.IsChallengeable);

        public bool IsChallengeableStage(long stageId)
        {
            var row = QuestData.FindStageRow(stageId);
            return row != null && QuestData.IsChallengeable(row);
        }

        /// <summary>The furthest zone of the difficulty the player has opened, or null.</summary>
        public AreaZoneEntity GetLatestZone(StageDifficulty difficulty) =>
            AllZones().Where(z => IsOf(z, difficulty) && z.IsChallengeable).LastOrDefault();

        static bool IsOf(AreaZoneEntity zone, StageDifficulty difficulty) =>
            difficulty == StageDifficulty.None || zone.Difficulty == difficulty;

        /// <summary>Every zone in story order: area by area, zone by zone.</summary>
        static IEnumerable<AreaZoneEntity> AllZones() =>
            MasterData.GetRows("area").OrderBy(a => a.GetInt("sort_order")).SelectMany(a => MakeZones(a.GetLong("area_id")));

        static AreaEntity MakeArea(DataRecord row)
        {
            // The banner and both background images all use the row's resource_id, and AreaNumber
            // is the sort_order, not a count.
            var area = new AreaEntity
            {
                Id = row.GetLong("area_id"),
                Name = row.GetString("name"),
                AreaNumber = row.GetInt("sort_order"),
                BannerImageResourceId = row.GetString("resource_id"),
                BackgroundImageResourceId = row.GetString("resource_id"),
                HardBackgroundImageResourceId = row.GetString("resource_id"),
            };
            // MakeZones is lazy, so ToList runs it once here and fixes the zones on the entity.
            area.Zones = MakeZones(area.Id).ToList();
            return area;
        }

        static IEnumerable<AreaZoneEntity> MakeZones(long areaId)
        {
            // number counts the area's main quests, so ZoneNumber is 1-based within the area, and
            // a quest with no stages still takes a number but yields no zone. Example: quest A
            // with Normal and Hard stages, then quest B with Normal stages, gives A/Normal 1,
            // A/Hard 1, B/Normal 2.
            var number = 0;
            foreach (var quest in QuestData.QuestsOf(QuestType.Main).Where(q => q.GetLong("area_id") == areaId))
            {
                number++;
                var stages = QuestData.StageRowsOf(quest.GetLong("quest_id")).Select(QuestData.MakeStage).ToList();
                // A zone is open when at least one stage of its difficulty is.
                foreach (var group in stages.GroupBy(s => s.Difficulty))
                {
                    yield return new AreaZoneEntity
                    {
                        ZoneId = quest.GetLong("quest_id"),
                        AreaId = areaId,
                        ZoneNumber = number,
                        Name = quest.GetString("name"),
                        Difficulty = group.Key,
                        IconResourceId = quest.GetString("resource_id"),
                        PositionX = quest.GetInt("position_x"),
                        PositionY = quest.GetInt("position_y"),
                        IsChallengeable = group.Any(s => s.IsChallengeable),
                        Stages = group.ToList(),
                    };
                }
            }
        }
    }
}
