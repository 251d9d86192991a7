// Stand-in for the Spine runtime's ExposedList: a list whose backing array (Items) is open to callers.
// Items may be longer than Count; the slots past Count are empty.
using System.Collections;
using System.Collections.Generic;

namespace Spine
{
	public class ExposedList<T> : IEnumerable<T>
	{
		public T[] Items = new T[4];
		public int Count;

		public void Add(T item)
		{
			EnsureCapacity(Count + 1);
			Items[Count++] = item;
		}

		/// <summary>
		/// Grows Count to at least size, filling new slots with empty values.
		/// </summary>
		internal void EnsureSize(int size)
		{
			EnsureCapacity(size);
			if (Count < size) { Count = size; }
		}

		void EnsureCapacity(int size)
		{
			if (Items.Length < size)
			{
				var items = new T[System.Math.Max(size, Items.Length * 2)];
				System.Array.Copy(Items, items, Count);
				Items = items;
			}
		}

		public void Clear()
		{
			System.Array.Clear(Items, 0, Items.Length);
			Count = 0;
		}

		public IEnumerator<T> GetEnumerator()
		{
			for (var i = 0; i < Count; i++)
			{
				yield return Items[i];
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
