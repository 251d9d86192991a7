namespace Gemini
{
    /// <summary>
    /// WrapListBody に並ぶアイコンのデータ
    /// </summary>
    public interface IWrapListIconData : IIconData
    {
    }
}
