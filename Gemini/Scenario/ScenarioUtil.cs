using System;
using System.Collections;
using UnityEngine;

namespace Gemini.Scenario
{
	/// <summary>
	/// Helpers the scenario commands share: the screen's size, ruby text, and curves run over time.
	/// </summary>
	public static class ScenarioUtil
	{
		public static float ScreenWidth => Screen.width;
		public static float ScreenHeight => Screen.height;
		public static float ScreenWidthHalf => Screen.width / 2f;
		public static float ScreenHeightHalf => Screen.height / 2f;

		/// <summary>
		/// The parts of a ruby "【base:reading】": { "base", "reading" }.
		/// </summary>
		public static string[] GetSplitStrings(string ruby)
		{
			return ruby.TrimStart('【').TrimEnd('】').Split(new[] { ':' }, 2);
		}

		public static Color ColorCurve(Color fromCol, Color toCol, float t)
		{
			return Color.Lerp(fromCol, toCol, t);
		}

		/// <summary>
		/// Hands apply the curve's value for the time passed (0 to 1) each frame on the scenario
		/// clock, for the given seconds; skip ends it early. The end value (1) is always applied,
		/// then onCompleted runs.
		/// </summary>
		public static IEnumerator CurveAnimation<T>(Action<T> apply, Func<float, T> curve, float seconds, Action onCompleted, ScenarioMainModel model)
		{
			for (float t = 0; t < seconds; t += TimeNode.Scenario.Delta)
			{
				if (model == null)
				{
					yield break;
				}
				apply(curve(t / seconds));
				yield return null;
				if (model.IsSkip)
				{
					break;
				}
			}
			apply(curve(1f));
			onCompleted?.Invoke();
		}
	}
}
