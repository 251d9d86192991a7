namespace Gemini
{
    /// <summary>
    /// 絞り込みと並び替えができるリスト（UnitList、ItemList、AccessoryList）
    /// </summary>
    public interface IFilterableList
    {
    }
}
