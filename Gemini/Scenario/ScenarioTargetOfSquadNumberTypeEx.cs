/*
 * Parses a string into a squad number by exact, case-sensitive match against each member's name.
 */
using UnityEngine;

namespace Gemini.Scenario
{
	public static class ScenarioTargetOfSquadNumberTypeEx
	{
		public static ScenarioTargetOfSquadNumber ConvertStringToScenarioTargetOfSquadNumber(this string str)
		{
			// Names keep their underscore, so "No_1" matches but "No1" or "no_1" falls back.
			foreach (ScenarioTargetOfSquadNumber type in System.Enum.GetValues(typeof(ScenarioTargetOfSquadNumber)))
			{
				if (string.Format("{0}", type) == str)
				{
					return type;
				}
			}
			// Unmatched strings give squad No_1.
			return ScenarioTargetOfSquadNumber.No_1;
		}
	}
}
