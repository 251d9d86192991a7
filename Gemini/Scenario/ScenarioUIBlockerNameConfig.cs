/*
 * Gives each UI blocker name twice: as string constants and as enum members spelled the same, so
 * an enum value's ToString output equals the matching constant. The enum values run zero to three
 * in the order the constants are declared.
 */
namespace Gemini.Scenario
{
    /// <summary>
    /// UIブロッカー名定数
    /// </summary>
    public static class ScenarioUIBlockerNameConfig
    {
        /// <summary>
        /// シナリオを再生している箇所以外
        /// </summary>
        public const string SubMaskUIBlocker = "SubMaskUIBlocker";

        /// <summary>
        /// シナリオメインのCanvas
        /// </summary>
        public const string MainCanvasBlocker = "MainCanvasBlocker";

        /// <summary>
        /// シナリオ管理クラスのPrefabの次に近いもの
        /// </summary>
        public const string MiddleCanvasBlocker = "MiddleCanvasBlocker";

        /// <summary>
        /// シナリオ管理クラスのPrefab
        /// </summary>
        public const string FrontCanvasBlocker = "FrontCanvasBlocker";
    }

    public enum ScenarioUIBlockerNameType
    {
        SubMaskUIBlocker,
        MainCanvasBlocker,
        MiddleCanvasBlocker,
        FrontCanvasBlocker
    }
}
