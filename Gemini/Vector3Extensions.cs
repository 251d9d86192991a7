/*
 * Drops a Vector3's z, returning its x and y as a Vector2.
 */
using UnityEngine;

namespace Gemini
{
    public static class Vector3Extensions {

        public static Vector2 XY(this Vector3 v) => new Vector2(v.x, v.y);

    }
}
