/*
 * Maps each SortingLayerNameType value to a sorting layer name string. The names are written as
 * literals rather than produced by ToString, so renaming an enum member does not change the string
 * returned for it.
 */
namespace Gemini
{
    public static class SortingLayerNameTypeEx
    {
        public static string GetSortingLayerName(this SortingLayerNameType type)
        {
            return SwitchEnumToString(type);
        }

        /// <summary>
        /// One case per listed member; any other value falls through to the default branch instead
        /// of failing.
        /// </summary>
        private static string SwitchEnumToString(SortingLayerNameType type)
        {
            switch(type)
            {
                case SortingLayerNameType.Default:
                    return "Default";
                case SortingLayerNameType.BackgroundCanvas:
                    return "BackgroundCanvas";
                case SortingLayerNameType.BackgroundEffect:
                    return "BackgroundEffect";
                case SortingLayerNameType.Character:
                    return "Character";
                case SortingLayerNameType.ActiveCharacter:
                    return "ActiveCharacter";
                case SortingLayerNameType.Effect:
                    return "Effect";
                case SortingLayerNameType.MainCanvas:
                    return "MainCanvas";
                case SortingLayerNameType.MainCanvasEffect:
                    return "MainCanvasEffect";
                case SortingLayerNameType.MiddleCanvas:
                    return "MiddleCanvas";
                case SortingLayerNameType.MiddleCanvasEffect:
                    return "MiddleCanvasEffect";
                case SortingLayerNameType.FrontCanvas:
                    return "FrontCanvas";
                case SortingLayerNameType.ScenarioCanvas:
                    return "ScenarioCanvas";
                case SortingLayerNameType.FrontCanvasEffect:
                    return "FrontCanvasEffect";
                case SortingLayerNameType.Dialog:
                    return "Dialog";
                case SortingLayerNameType.DialogCanvasEffect:
                    return "DialogCanvasEffect";
                case SortingLayerNameType.Screen:
                    return "Screen";
                // Unlisted values get "Default", the same string as SortingLayerNameType.Default,
                // so a value without a case is not reported.
                default:
                    return "Default";
            }
        }
    }
}
