using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Event;
using GeServerAgent.Model.Service.ApiTask.Scenario;
using GeServerAgent.Model.Service.Internal;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// The stories: the units' episodes (master "unit_scenario", released by the unit's friendship,
    /// viewed ones in the player's "viewed_unit_scenarios"), and the album's stories (masters
    /// "story_title", "story_scenario" and "ui_scene_scenario"), which list only what the player
    /// has read (the player's "read_scenarios").
    /// </summary>
    public class ScenarioService
    {
        public static ScenarioService Instance { get; } = new ScenarioService();

        /// <summary>The unit's episodes in their order, each with what the player may do with it.</summary>
        public Task<List<UnitScenarioEntity>> GetUnitScenarios(long unitId)
        {
            var friendship = PlayerDataService.Instance.GetSection("units")
                .Where(u => u.GetLong("unit_id") == unitId)
                .Select(u => u.GetInt("friendship"))
                .DefaultIfEmpty(0)
                .Max();
            var viewed = new HashSet<long>(PlayerDataService.Instance.GetSection("viewed_unit_scenarios").Select(v => v.GetLong("scenario_id")));
            var scenarios = MasterData.GetRows("unit_scenario")
                .Where(s => s.GetLong("unit_id") == unitId)
                .OrderBy(s => s.GetInt("episode_number"))
                .Select(s =>
                {
                    var hasR18 = s.GetBool("has_r18");
                    var released = s.GetInt("friendship") <= friendship;
                    return new UnitScenarioEntity
                    {
                        Id = s.GetLong("id"),
                        Title = s.GetString("title"),
                        Friendship = s.GetInt("friendship"),
                        ResourceId = s.GetString("resource_id"),
                        IsReleased = released,
                        IsNew = released && !viewed.Contains(s.GetLong("id")),
                        HasR18 = hasR18,
                        IsProhibited = hasR18 && !EnvironmentConfig.IsR18,
                    };
                })
                .ToList();
            return Task.FromResult(scenarios);
        }

        /// <summary>
        /// Tells the server the player opens the episode; false when the server does not allow it
        /// (the episode is not released for the player).
        /// </summary>
        public async Task<bool> ViewUnitScenario(long scenarioId)
        {
            var data = await ApiClient.Post("scenario/view_unit", new Dictionary<string, string>
            {
                ["scenario_id"] = scenarioId.ToString(CultureInfo.InvariantCulture),
            });
            return data != null && (bool)data["viewed"];
        }

        /// <summary>The main story's titles that have begun, the prologue among them, in order.</summary>
        public List<EventTitleEntity> GetMainStoryTitles()
        {
            return GetStoryTitles(false).OrderBy(t => t.Id).ToList();
        }

        /// <summary>The events' stories that have begun, the newest first.</summary>
        public List<EventTitleEntity> GetEventStoryTitles()
        {
            return GetStoryTitles(true).OrderByDescending(t => t.StartAt).ToList();
        }

        public List<EventScenarioEntity> GetMainStoryScenarios(long titleId)
        {
            return GetStoryScenarios(titleId);
        }

        public List<EventScenarioEntity> GetEventStoryScenarios(long titleId)
        {
            return GetStoryScenarios(titleId);
        }

        /// <summary>The prologue's chapters: those of the main story title marked as the prologue.</summary>
        public List<EventScenarioEntity> GetTutorialScenarios()
        {
            return GetStoryTitles(false).Where(t => t.IsPrologue).SelectMany(t => GetStoryScenarios(t.Id)).ToList();
        }

        /// <summary>The screens' own story scenes, each screen with the scenes of it the player has read.</summary>
        public List<UiSceneScenarioEntity> GetPlaybackUiSceneStories()
        {
            var read = ReadScenarios();
            return MasterData.GetRows("ui_scene_scenario")
                .Where(s => read.Contains(s.GetString("scenario_resource_id")))
                .GroupBy(s => s.GetInt("ui_scene_type"))
                .OrderBy(g => g.Key)
                .Select(g => new UiSceneScenarioEntity
                {
                    UiSceneType = (UiSceneType)g.Key,
                    BannerImageResourceId = g.First().GetString("banner_image_resource_id"),
                    ScenarioResourceIds = g.Select(s => s.GetString("scenario_resource_id")).ToList(),
                })
                .ToList();
        }

        IEnumerable<EventTitleEntity> GetStoryTitles(bool isEvent)
        {
            var now = ServerClock.Now;
            return MasterData.GetRows("story_title")
                .Where(t => t.GetBool("is_event") == isEvent)
                .Select(t => new EventTitleEntity
                {
                    Id = t.GetLong("id"),
                    Name = t.GetString("name"),
                    BannerImageResourceId = t.GetString("banner_image_resource_id"),
                    IsEvent = isEvent,
                    IsPrologue = t.GetBool("is_prologue"),
                    StartAt = DateTime.Parse(t.GetString("start_at"), CultureInfo.InvariantCulture),
                })
                .Where(t => t.StartAt <= now);
        }

        /// <summary>The title's chapters the player has read, by their number.</summary>
        List<EventScenarioEntity> GetStoryScenarios(long titleId)
        {
            var read = ReadScenarios();
            return MasterData.GetRows("story_scenario")
                .Where(s => s.GetLong("title_id") == titleId && read.Contains(s.GetString("scenario_resource_id")))
                .OrderBy(s => s.GetInt("scenario_number"))
                .Select(s => new EventScenarioEntity
                {
                    Id = s.GetLong("id"),
                    Name = s.GetString("name"),
                    ScenarioNumber = s.GetInt("scenario_number"),
                    ScenarioResourceId = s.GetString("scenario_resource_id"),
                })
                .ToList();
        }

        static HashSet<string> ReadScenarios()
        {
            return new HashSet<string>(PlayerDataService.Instance.GetSection("read_scenarios").Select(r => r.GetString("scenario_resource_id")));
        }
    }
}
