/*
 * Returns the item at index, or the caller's default when the index is negative or at or past
 * Count.
 */
using System;
using System.Collections.Generic;

public static class ListExtensions
{
	public static T ElementAtOrDefault<T>(this IList<T> self, int index, T defaultValue)
	{
		if (index < 0 || index >= self.Count)
		{
			return defaultValue;
		}
		return self[index];
	}
}
