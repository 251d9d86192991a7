/*
 * Declares an editor command for a cut-in window shown at the left or right of the screen, with a
 * color, a position and a character resource id. The color and position are chosen from
 * list-backed enums. It implements IPreloadable, but its initialization, start and preload bodies
 * perform no work.
 */
using System.Threading.Tasks;
using UnityEngine;
using Gemini.Resource;
using Gemini.ScenarioEditor;
using Newtonsoft.Json;

namespace Gemini.Scenario
{
    [ScenarioCommand(Category = "Character", DisplayName = "Cutin Window Setting", SimpleDescription = "画面の左右に表示するキャラクターの設定")]
    public class ScCutinWindow : ScenarioCommand, IPreloadable
    {
        [SerializeField, ListAsEnum(typeof(ScenarioColorType)), Tooltip("キャラクターイメージの色(略 : 可)")]
        private string characterColor = "";
        [SerializeField, ListAsEnum(typeof(ScenarioCutinPositionType)), Tooltip("エモート、立ち絵の表示位置(略 : 可)")]
        private string cutinPosition = "";
        [SerializeField, Tooltip("キャラクターリソースID")]
        private string characterPath = "";

        public ScCutinWindow() { }

        public override void InitializeConstructor()
        {
        }

        public override void OnStart(ScenarioMainModel model)
        {
        }

        public async Task Preload()
        {
        }
    }
}
