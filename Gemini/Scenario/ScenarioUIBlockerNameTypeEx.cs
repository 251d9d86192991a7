/*
 * Maps each blocker type to the name of its blocker object and the layer it sits on.
 */
namespace Gemini.Scenario
{
    public static class ScenarioUIBlockerNameTypeEx
    {
        public static string GetBlockerName(this ScenarioUIBlockerNameType type)
        {
            switch (type)
            {
                case ScenarioUIBlockerNameType.SubMaskUIBlocker:
                    return "SubMaskUIBlocker";
                case ScenarioUIBlockerNameType.MainCanvasBlocker:
                    return "MainCanvasBlocker";
                case ScenarioUIBlockerNameType.MiddleCanvasBlocker:
                    return "MiddleCanvasBlocker";
                case ScenarioUIBlockerNameType.FrontCanvasBlocker:
                    return "FrontCanvasBlocker";
                default:
                    // Any other value gets the name "EmptyCanvas".
                    return "EmptyCanvas";
            }
        }
        public static int GetLayer(this ScenarioUIBlockerNameType type)
        {
            switch (type)
            {
                // The sub-mask blocker sits on the scenario UI layer, apart from the three canvas
                // blockers on the plain UI layer.
                case ScenarioUIBlockerNameType.SubMaskUIBlocker:
                    return LayerNameType.UIScenario.GetLayer();
                case ScenarioUIBlockerNameType.MainCanvasBlocker:
                case ScenarioUIBlockerNameType.MiddleCanvasBlocker:
                case ScenarioUIBlockerNameType.FrontCanvasBlocker:
                    return LayerNameType.UI.GetLayer();
                default:
                    // Unlisted values land on the Default layer, matching the "EmptyCanvas" name
                    // fallback.
                    return LayerNameType.Default.GetLayer();
            }
            
        }
    }
}
