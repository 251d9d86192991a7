// Replacement for RuntimeUnitTestToolkit's assertions: each throws AssertFailedException when it does
// not hold.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RuntimeUnitTestToolkit
{
	public class AssertFailedException : Exception
	{
		public AssertFailedException(string message) : base(message) { }
	}

	public static class Assert
	{
		public static void IsTrue(bool condition)
		{
			if (!condition) { throw new AssertFailedException("expected true"); }
		}
	}

	public static class AssertExtensions
	{
		public static void Is<T>(this T actual, T expected)
		{
			if (!EqualityComparer<T>.Default.Equals(actual, expected)) { throw new AssertFailedException("expected " + expected + ", actual " + actual); }
		}

		public static void IsNot<T>(this T actual, T notExpected)
		{
			if (EqualityComparer<T>.Default.Equals(actual, notExpected)) { throw new AssertFailedException("expected not " + notExpected); }
		}

		public static void IsNull<T>(this T value) where T : class
		{
			if (value != null) { throw new AssertFailedException("expected null, actual " + value); }
		}

		public static void IsNotNull<T>(this T value) where T : class
		{
			if (value == null) { throw new AssertFailedException("expected not null"); }
		}

		public static void IsTrue(this bool value)
		{
			if (!value) { throw new AssertFailedException("expected true"); }
		}

		public static void IsFalse(this bool value)
		{
			if (value) { throw new AssertFailedException("expected false"); }
		}

		public static void IsApproximately(float actual, float expected, float tolerance)
		{
			if (!(Math.Abs(actual - expected) <= tolerance)) { throw new AssertFailedException("expected " + expected + " within " + tolerance + ", actual " + actual); }
		}

		public static void IsApproximately(Vector2 actual, Vector2 expected, float tolerance)
		{
			IsApproximately(actual.x, expected.x, tolerance);
			IsApproximately(actual.y, expected.y, tolerance);
		}

		public static void IsApproximately(Vector3 actual, Vector3 expected, float tolerance)
		{
			IsApproximately(actual.x, expected.x, tolerance);
			IsApproximately(actual.y, expected.y, tolerance);
			IsApproximately(actual.z, expected.z, tolerance);
		}

		public static void IsApproximately(Color actual, Color expected, float tolerance)
		{
			IsApproximately(actual.r, expected.r, tolerance);
			IsApproximately(actual.g, expected.g, tolerance);
			IsApproximately(actual.b, expected.b, tolerance);
			IsApproximately(actual.a, expected.a, tolerance);
		}
	}
}
