/*
 * Computes the smallest axis-aligned Rect that encloses a set of points.
 */
using UnityEngine;

public class RectUtil
{
	public static Rect Unites(params Vector2[] points)
	{
		// Null or empty input yields a zero-size Rect at the origin.
		if (points == null || points.Length == 0) return default(Rect);
		var minX = points[0].x;
		var maxX = points[0].x;
		var minY = points[0].y;
		var maxY = points[0].y;
		for (var i = 1; i < points.Length; i++)
		{
			minX = Mathf.Min(minX, points[i].x);
			maxX = Mathf.Max(maxX, points[i].x);
			minY = Mathf.Min(minY, points[i].y);
			maxY = Mathf.Max(maxY, points[i].y);
		}
		return Rect.MinMaxRect(minX, minY, maxX, maxY);
	}
}
