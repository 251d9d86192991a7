/*
 * Lists the sorting layers in their declared order. ScenarioCanvas sits between FrontCanvas and
 * FrontCanvasEffect, and the Dialog layers come after both.
 */
namespace Gemini
{
    /// <summary>
    /// ソーティングレイヤの種別。奥から手前の順。名前は SortingLayerNameTypeEx.GetSortingLayerName で得る。
    /// </summary>
    public enum SortingLayerNameType
    {
        Default,
        BackgroundCanvas,
        BackgroundEffect,
        Character,
        ActiveCharacter,
        Effect,
        MainCanvas,
        MainCanvasEffect,
        MiddleCanvas,
        MiddleCanvasEffect,
        FrontCanvas,
        ScenarioCanvas,
        FrontCanvasEffect,
        Dialog,
        DialogCanvasEffect,
        Screen,
    }
}
