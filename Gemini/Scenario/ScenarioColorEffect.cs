using UnityEngine;

namespace Gemini.Scenario
{
	/// <summary>
	/// シナリオの色に関わること
	/// </summary>
	public class ScenarioColorEffect
	{
		/// <summary>
		/// Sepiaフィルタカラー Get
		/// </summary>
		/// <returns></returns>
		public static Color GetSepia()
		{
			// Blue is given directly as 0.55 rather than as a 0-255 value.
			return new Color(255f / 255f, 204f / 255f, 0.55f, 255f / 255f);
		}
	}
}
