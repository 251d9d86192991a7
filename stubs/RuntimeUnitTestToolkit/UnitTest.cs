// Replacement for RuntimeUnitTestToolkit's UnitTest: keeps the test methods registered for the player's
// test runner, by test class.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RuntimeUnitTestToolkit
{
	public static class UnitTest
	{
		static readonly Dictionary<string, List<KeyValuePair<string, Action>>> _tests = new Dictionary<string, List<KeyValuePair<string, Action>>>();

		/// <summary>
		/// The registered tests: test class name to (method name, run) pairs.
		/// </summary>
		public static IReadOnlyDictionary<string, List<KeyValuePair<string, Action>>> Tests { get { return _tests; } }

		/// <summary>
		/// Registers each public parameterless void method that T declares as a test, run on a new T.
		/// </summary>
		public static void RegisterAllMethods<T>() where T : new()
		{
			var group = typeof(T).Name;
			List<KeyValuePair<string, Action>> list;
			if (!_tests.TryGetValue(group, out list))
			{
				list = new List<KeyValuePair<string, Action>>();
				_tests[group] = list;
			}
			foreach (var method in typeof(T).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
			{
				if (method.ReturnType != typeof(void) || method.GetParameters().Length != 0 || method.IsSpecialName) { continue; }
				var test = method;
				list.Add(new KeyValuePair<string, Action>(test.Name, () => test.Invoke(new T(), null)));
			}
		}
	}
}
