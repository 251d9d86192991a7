/*
 * Keeps a list of moving, ageing control points and samples them as a Catmull-Rom spline over a
 * normalized parameter. PushPoint appends points in order. Update moves each point by its velocity
 * and counts down its lifetime, and it can drop points whose lifetime has run out. GetValue,
 * GetVelocity and GetLifetime interpolate the remaining points in insertion order, with s from 0
 * at the first key to 1 at the last.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Gemini
{
    public class ParticleCatmullRomCurve
    {
		private class Key
		{
			public Vector3 value;
			public Vector3 velocity;
			public float lifetime;

			public Key(Vector3 value, Vector3 velocity, float lifetime)
			{
				this.value = value;
				this.velocity = velocity;
				this.lifetime = lifetime;
			}
		}

		private List<Key> keys = new List<Key>();

		public int Count { get { return keys.Count; } }

		public void PushPoint(Vector3 value, Vector3 velocity, float lifetime)
		{
			keys.Add(new Key(value, velocity, lifetime));
		}

		public void Update(float deltaTime, bool checkLife = true)
		{
			foreach (var key in keys)
			{
				key.value += deltaTime * key.velocity;
				key.lifetime -= deltaTime;
			}
			// Culling runs after every key has moved; with checkLife false, lifetimes can go
			// negative and are still sampled.
			if (checkLife) keys.RemoveAll(k => k.lifetime <= 0);
		}

		public void Clear()
		{
			keys.Clear();
		}

		private float Cubic(float p0, float p1, float v0, float v1, float s)
		{
			// Cubic Hermite in Horner form: it equals p0 at s=0 and p1 at s=1, with v0 and v1 as
			// the end tangents.
			return (((2 * (p0 - p1) + v0 + v1) * s - (3 * (p0 - p1) + 2 * v0 + v1)) * s + v0) * s + p0;
		}

		private Vector3 Cubic(Vector3 p0, Vector3 p1, Vector3 v0, Vector3 v1, float s)
		{
			return (((2 * (p0 - p1) + v0 + v1) * s - (3 * (p0 - p1) + 2 * v0 + v1)) * s + v0) * s + p0;
		}

		private T CatmullRom<T>(Func<int, T> elementAt, int count, float s, Func<T, T, T, T, float, T> curve)
		{
			if (count <= 0) return default(T);
			if (count == 1) return elementAt(0);
			if (s <= 0.0f) return elementAt(0);
			if (s >= 1.0f) return elementAt(count - 1);

			// Maps s onto the key segments. For example, 5 keys and s=0.6 give index 2.4, so
			// segment 2 to 3 at local t 0.4, with neighbours 1 and 4. The clamps repeat the end
			// keys for the first and last segment.
			var index = s * (count - 1);
			var i = Mathf.FloorToInt(index);
			index -= i;

			var i0 = Mathf.Clamp(i - 1, 0, count - 1);
			var i1 = Mathf.Clamp(i + 1, 0, count - 1);
			var i2 = Mathf.Clamp(i + 2, 0, count - 1);

			return curve(elementAt(i0), elementAt(i), elementAt(i1), elementAt(i2), index);
		}

		private float CatmullRom(Func<int, float> elementAt, int count, float s)
		{
			return CatmullRom(elementAt, count, s, (p0, p1, p2, p3, t) => Cubic(p1, p2, (p2 - p0) / 2.0f, (p3 - p1) / 2.0f, t));
		}

		private Vector3 CatmullRom(Func<int, Vector3> elementAt, int count, float s)
		{
			return CatmullRom(elementAt, count, s, (p0, p1, p2, p3, t) => Cubic(p1, p2, (p2 - p0) / 2.0f, (p3 - p1) / 2.0f, t));
		}

		public Vector3 GetValue(float s)
		{
			return CatmullRom(i => keys[i].value, keys.Count, s);
		}

		public Vector3 GetVelocity(float s)
		{
			return CatmullRom(i => keys[i].velocity, keys.Count, s);
		}

		public float GetLifetime(float s)
		{
			return CatmullRom(i => keys[i].lifetime, keys.Count, s);
		}
	}
}
