/// <summary>
/// ショップのタブ。値はタブの並び順と同じ。
/// </summary>
public enum ShopTabType
{
    Point,
    Stone,
    Expansion,
    Exchange,
}
