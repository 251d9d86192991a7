/*
 * Builds a Vector3 by adding a z after, or an x before, a Vector2.
 */
using UnityEngine;

public static class VectorUtil
{
	public static Vector3 Make(this Vector2 xy, float z)
	{
		return new Vector3(xy.x, xy.y, z);
	}

	public static Vector3 Make(float x, Vector2 yz)
	{
		return new Vector3(x, yz.x, yz.y);
	}
}
