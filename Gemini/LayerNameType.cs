/*
 * The values are implicit, so Default is 0 and UIOption is 6, and reordering the members changes
 * them.
 */
namespace Gemini
{
    /// <summary>
    /// レイヤの種別。名前は LayerNameTypeEx.GetLayerName で得る。
    /// </summary>
    public enum LayerNameType
    {
        Default,
        UI,
        UIBackground,
        GachaAnimation,
        UIScenario,
        Screen,
        UIOption,
    }
}
