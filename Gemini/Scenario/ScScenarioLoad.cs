/*
 * Swaps in another scenario file. Preload warms that file's cache. OnStart hands the cached
 * TextAsset to the command loader, and the load callback clears the log and continues with the
 * first loaded command. While the command is Running, the empty OnExecute waits for that callback
 * to advance the state.
 */
using Gemini.ScenarioEditor;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "ProgressControl",
        DisplayName = "Next Play Scenario Setting",
        SimpleDescription = "次に再生したいシナリオの設定")]
    public class ScScenarioLoad : ScenarioCommand, IPreloadable
    {
        [SerializeField, Tooltip("次のシナリオを読み込む")]
        string scenarioPath;

        public ScScenarioLoad() { }

        public ScScenarioLoad(string inScenarioPath)
        {
            scenarioPath = inScenarioPath;
        }

        public async Task Preload()
        {
            var jsonSetting = ScenarioJsonSetting.CreateInstance(scenarioPath);
            await jsonSetting.Preload();
        }

        public override void OnStart(ScenarioMainModel model)
        {
            var jsonSetting = ScenarioJsonSetting.CreateInstance(scenarioPath);
            TextAsset textAsset = jsonSetting.GetCahedScenario();
            if (textAsset == null)
            {
                // In the ScenarioEditor scene, a missing file sets the scene flag to an empty
                // string. OnStart then returns without advancing, so the state stays at Start.
                if (SceneManager.GetActiveScene().name == "ScenarioEditor")
                {
                    model.SetSceneFlag("");
                    return;
                }
                else
                {
                    GeServerAgent.Utility.GeLogger.Warning("File not found. FilePath =>" + scenarioPath);
                    // In other scenes, a missing file continues the scenario with an ScEmpty
                    // instead of stopping.
                    nextCommand = new ScEmpty();
                    ToNextState();
                    return;
                }
            }
            else
            {
                commandLoader.TextData = textAsset;
                model.InitProgress();
                commandLoader.Load(command =>
                {
                    model.ScenarioMainLogPanel.ClearAllLog();
                    nextCommand = command;

                    // Unused assets are released and a garbage collection is forced after
                    // nextCommand has been replaced.
                    Resources.UnloadUnusedAssets();
                    System.GC.Collect();
                    ToNextState();
                });
            }
            ToNextState();
        }

        public override void OnExecute(ScenarioMainModel model, float delta) { }
    }
}
