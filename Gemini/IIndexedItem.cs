/*
 * A list element paired with its current index, both read-only.
 */
namespace Gemini
{
    /// <summary>
    /// 自分の現在の位置を持つ要素（IndexedList）
    /// </summary>
    public interface IIndexedItem<T>
    {
        int Index { get; }

        T Value { get; }
    }
}
