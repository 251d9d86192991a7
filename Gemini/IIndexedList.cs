/*
 * A read-only list whose indexer gives items that carry their own index; Values gives the bare
 * values.
 */
using System.Collections.Generic;

namespace Gemini
{
    /// <summary>
    /// 要素が自分の位置を知っているリスト（IndexedList）
    /// </summary>
    public interface IIndexedList<T>
    {
        int Count { get; }

        IIndexedItem<T> this[int i] { get; }

        IEnumerable<T> Values { get; }
    }
}
