/*
 * Small general helpers: swapping two variables, comparing floats within a tolerance, and testing
 * enum flags.
 */
using System;
using UnityEngine;

namespace Gemini
{
	// reusable helper code
	public static class Util
	{
		public static void Swap<T>(ref T lhs, ref T rhs) { T t = lhs; lhs = rhs; rhs = t; }
		public static bool Close(float a, float b, float tolerance) { return Mathf.Abs(a-b)<=tolerance; }
		public static bool HasFlag(this Enum variable, Enum value)
		{
			// Both arguments must be of the same enum type, or an ArgumentException is thrown.
			if (variable.GetType() != value.GetType())
				throw new ArgumentException("The checked flag is not from the same type as the checked variable.");

			var flagValue = Convert.ToInt32(value);

			// A zero flag counts as never set, so testing a None value against anything gives
			// false.
			if (flagValue == 0) return false;

			return (Convert.ToInt32(variable) & flagValue) == flagValue;
		}
	}
}
