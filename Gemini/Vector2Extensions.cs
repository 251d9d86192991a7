/*
 * Plain 2D vector helpers for angle, the scalar cross product, component clamping and
 * counterclockwise rotation by any angle or by quarter turns.
 */
using UnityEngine;

namespace Gemini
{
    public static class Vector2Extensions
    {
        public static float Radian(this Vector2 v)
        {
            // Atan2 gives radians in the range -π to π: (0, 1) gives π/2 and (-1, 0) gives π.
            return Mathf.Atan2(v.y, v.x);
        }

        public static float Cross(this Vector2 u, Vector2 v)
        {
            // The z component of the 3D cross product: positive when v lies counterclockwise from
            // u, zero when they are parallel.
            return u.x * v.y - u.y * v.x;
        }

        public static Vector2 Clamp(this Vector2 v, float min, float max)
        {
            return new Vector2(Mathf.Clamp(v.x, min, max), Mathf.Clamp(v.y, min, max));
        }

        public static Vector2 Clamp(this Vector2 v, Vector2 min, Vector2 max)
        {
            return new Vector2(Mathf.Clamp(v.x, min.x, max.x), Mathf.Clamp(v.y, min.y, max.y));
        }

        public static Vector2 Rotated(this Vector2 v, float radian)
        {
            float cos = Mathf.Cos(radian);
            float sin = Mathf.Sin(radian);
            // The standard rotation matrix, counterclockwise for positive radians: (1, 0) rotated
            // by π/2 gives (0, 1), up to float rounding.
            return new Vector2(cos * v.x - sin * v.y, sin * v.x + cos * v.y);
        }

        public static Vector2 Rotated90(this Vector2 v)
        {
            // An exact quarter turn counterclockwise, with no trig rounding: (1, 0) becomes (0,
            // 1).
            return new Vector2(-v.y, v.x);
        }

        public static Vector2 Rotated180(this Vector2 v)
        {
            return new Vector2(-v.x, -v.y);
        }

        public static Vector2 Rotated270(this Vector2 v)
        {
            // A quarter turn clockwise: (1, 0) becomes (0, -1).
            return new Vector2(v.y, -v.x);
        }
    }
}
