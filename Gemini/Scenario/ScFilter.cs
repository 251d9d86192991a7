/*
 * Applies a named filter, such as sepia or monochrome, to the screen, to the message window's
 * scenario icon, or to both, as chosen by filterTargetType. The work is done in OnStart, which
 * then calls ToNextState straight away, so the command takes no frames of its own.
 */
using System.Configuration;
using UnityEngine;
using Gemini.ScenarioEditor;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "Effect", DisplayName = "Window Filter Setting", SimpleDescription = "画面効果設定(セピアやモノクロなど)")]
    public class ScFilter : ScenarioCommand
    {
        [SerializeField, ListAsEnum(typeof(ScenarioFilterEffectType)), Tooltip("フィルター名(略 : 可)")] string filterName;
        string filterMode;

        [SerializeField, ListAsEnum(typeof(ScenarioFilterEffectTargetType)), Tooltip("フィルターをかける場所")] string filterTargetType;

        public ScFilter()
        {
        }

        /// <summary>
        /// This constructor sets only the filter name and mode. filterTargetType keeps its field
        /// default, so the target is whatever the parser returns for that value.
        /// </summary>
        public ScFilter(string inFilterName, string inFilterMode)
        {
            this.filterName = inFilterName;
            this.filterMode = inFilterMode;
        }

        public override void OnStart(ScenarioMainModel model)
        {
            InvokeFilterTargetTypeAction(model);
            ToNextState();
        }

        private void InvokeFilterTargetTypeAction(ScenarioMainModel model)
        {
            // Default and any value outside the three named cases both filter only the screen.
            // Icon touches only the message window. Both applies the screen filter first and then
            // the icon filter.
            switch (ScenarioFilterEffectTargetTypeEx.ParseScenarioFilterEffectTargetType(filterTargetType))
            {
                case ScenarioFilterEffectTargetType.Default:
                    new FilterEffectMode(model).SwitchFilter(filterName);
                    break;
                case ScenarioFilterEffectTargetType.Icon:
                    model.ScenarioMainMessageWindowPanel.UpdateScenarioIconFilter(filterName);
                    break;
                case ScenarioFilterEffectTargetType.Both:
                    new FilterEffectMode(model).SwitchFilter(filterName);
                    model.ScenarioMainMessageWindowPanel.UpdateScenarioIconFilter(filterName);
                    break;
                default:
                    new FilterEffectMode(model).SwitchFilter(filterName);
                    break;
            }

        }
    }
}
