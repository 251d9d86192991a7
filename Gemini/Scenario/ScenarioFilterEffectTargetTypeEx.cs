/*
 * Parses a filter effect target name by exact, case-sensitive comparison with each
 * ScenarioFilterEffectTargetType member name; an unmatched or null string returns Default.
 */
using UnityEngine;

namespace Gemini.Scenario
{
	public static class ScenarioFilterEffectTargetTypeEx
	{
		/// <summary>
		/// エフェクト対象を文字列からエフェクト対象名の列挙体
		/// </summary>
		/// <returns></returns>
		public static ScenarioFilterEffectTargetType ParseScenarioFilterEffectTargetType(this string str)
		{
			foreach (ScenarioFilterEffectTargetType value in System.Enum.GetValues(typeof(ScenarioFilterEffectTargetType)))
			{
				if (value.ToString() == str)
				{
					return value;
				}
			}
			return ScenarioFilterEffectTargetType.Default;
		}
	}
}
