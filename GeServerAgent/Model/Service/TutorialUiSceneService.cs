using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Tutorial;
using GeServerAgent.Model.Service.Internal;

namespace GeServerAgent.Model.Service
{
    /// <summary>
    /// The stories that explain a screen the first time it opens: master "tutorial_ui_scene"
    /// (tutorial_ui_scene_id, ui_scene_type, order, scenario_resource_id); those the player has
    /// seen are player_data "tutorial_ui_scenes" (tutorial_ui_scene_id).
    /// </summary>
    public partial class TutorialUiSceneService
    {
        public static TutorialUiSceneService Instance { get; } = new TutorialUiSceneService();

        /// <summary>Whether every story of the screen has been seen (true when it has none).</summary>
        public bool IsCompleted(UiSceneType uiSceneType)
        {
            return GetTutorialUiSceneOrderEntity(uiSceneType).Count == 0;
        }

        /// <summary>The screen's stories not seen yet, in order.</summary>
        public List<TutorialUiSceneOrderEntity> GetTutorialUiSceneOrderEntity(UiSceneType uiSceneType)
        {
            var seen = new HashSet<long>(PlayerDataService.Instance.GetSection("tutorial_ui_scenes").Select(r => r.GetLong("tutorial_ui_scene_id")));
            return MasterData.GetRows("tutorial_ui_scene")
                .Where(r => (UiSceneType)Enum.Parse(typeof(UiSceneType), r.GetString("ui_scene_type")) == uiSceneType && !seen.Contains(r.GetLong("tutorial_ui_scene_id")))
                .OrderBy(r => r.GetInt("order"))
                .Select(r => new TutorialUiSceneOrderEntity
                {
                    TutorialUiSceneId = r.GetLong("tutorial_ui_scene_id"),
                    Order = r.GetInt("order"),
                    TutorialUiScene = new TutorialUiSceneEntity
                    {
                        UiSceneType = uiSceneType,
                        ScenarioResourceId = r.GetString("scenario_resource_id"),
                    },
                })
                .ToList();
        }

        /// <summary>Records on the server that the player has seen the story ("tutorial_ui_scene/save").</summary>
        public async Task SaveTutorialUiScene(long tutorialUiSceneId)
        {
            await ApiClient.Post("tutorial_ui_scene/save", new Dictionary<string, string> { ["tutorial_ui_scene_id"] = tutorialUiSceneId.ToString() });
        }
    }
}
