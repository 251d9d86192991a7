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
    /// The tutorial: its steps (master "tutorial": step_number, timing_type, ui_scene_type,
    /// scenario_resource_id, area_zone_stage_id) and the step the player has done (player
    /// "tutorial_step"). A step done is first counted here and then saved ("tutorial/save").
    /// </summary>
    public class TutorialService
    {
        public static TutorialService Instance { get; } = new TutorialService();

        int? _progressedStep;

        /// <summary>The last step done, counted here or else as the server has it.</summary>
        int DoneStep => Math.Max(_progressedStep ?? 0, PlayerDataService.Instance.Core.GetInt("tutorial_step"));

        /// <summary>Whether the player is still in the tutorial, that is a step remains.</summary>
        public bool IsTutorialActive()
        {
            return GetNextTutorial() != null;
        }

        /// <summary>The step to do next; null when every step is done.</summary>
        public TutorialEntity GetNextTutorial()
        {
            var row = MasterData.GetRows("tutorial")
                .Where(r => r.GetInt("step_number") > DoneStep)
                .OrderBy(r => r.GetInt("step_number"))
                .FirstOrDefault();
            if (row == null)
            {
                return null;
            }
            return new TutorialEntity
            {
                StepNumber = row.GetInt("step_number"),
                TimingType = Parse<TutorialTimingType>(row.GetString("timing_type")),
                UiSceneType = Parse<UiSceneType>(row.GetString("ui_scene_type")),
                ScenarioResourceId = row.GetString("scenario_resource_id"),
                AreaZoneStageId = row.Has("area_zone_stage_id") ? row.GetLong("area_zone_stage_id") : (long?)null,
            };
        }

        /// <summary>Counts the next step as done (kept here until SaveTutorial).</summary>
        public void ProgressTutorial()
        {
            var next = GetNextTutorial();
            if (next != null)
            {
                _progressedStep = next.StepNumber;
            }
        }

        /// <summary>Saves the steps done on the server.</summary>
        public async Task SaveTutorial()
        {
            await ApiClient.Post("tutorial/save", new Dictionary<string, string> { ["tutorial_step"] = DoneStep.ToString() });
        }

        static T Parse<T>(string text) where T : struct
        {
            return string.IsNullOrEmpty(text) ? default(T) : (T)Enum.Parse(typeof(T), text);
        }
    }
}
