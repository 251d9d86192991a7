/*
 * Parses a string into a medal target by exact, case-sensitive match against each member's name.
 */
using UnityEngine;

namespace Gemini.Scenario
{
	public static class ScenarioTargetOfMedalTypeEx
	{
		public static ScenarioTargetOfMedalType ConvertStringToScenarioTargetOfMedalType(this string str)
		{
			foreach (ScenarioTargetOfMedalType type in System.Enum.GetValues(typeof(ScenarioTargetOfMedalType)))
			{
				// Formatting yields the name, so "Unit" matches Unit; null matches nothing.
				if (string.Format("{0}", type) == str)
				{
					return type;
				}
			}
			// Unmatched strings target Unit.
			return ScenarioTargetOfMedalType.Unit;
		}
	}
}
