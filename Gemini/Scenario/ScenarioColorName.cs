/*
 * Maps a scenario colour name to an opaque Unity Color. Any name not in the switch, including
 * null, falls through to black.
 */
using UnityEngine;

namespace Gemini.Scenario
{
	/// <summary>
	/// シナリオ内の色指定
	/// </summary>
	public class ScenarioColorName
	{
		/// <summary>
		/// 色の取得
		/// </summary>
		/// <param name="inColorName">色名</param>
		/// <returns>色</returns>
		public static Color GetColor(string inColorName) {

			// Matching is exact and case-sensitive, so "Black" or "white " get the black fallback.
			switch (inColorName)
			{
				case "black": return new Color(   0f/255f,   0f/255f,   0f/255f, 255f/255f);
				case "gray" : return new Color( 128f/255f, 128f/255f, 128f/255f, 255f/255f);
				// "nature", "white" and "pure_white" share one case and all give opaque white.
				case "nature":
				case "white":
				case "pure_white": return new Color(255f/255f, 255f/255f, 255f/255f, 255f/255f);
				// Red is written as fractions rather than n/255, so it is a darker red than (1, 0,
				// 0).
				case "red"  : return new Color( 0.7019f, 0.1254f, 0.047f, 255f/255f);
				case "green": return new Color(   0f/255f, 255f/255f,   0f/255f, 255f/255f);
				case "blue" : return new Color(   0f/255f,   0f/255f, 255f/255f, 255f/255f);
				case "pink" : return new Color( 255f/255f, 102f/255f, 204f/255f, 255f/255f);
				case "yellow": return new Color(255f/255f, 255f/255f, 0f/255f, 255f/255f);

				case "orange": return new Color(237f/255f, 125f/255f, 49f/255f, 255f/255f);
				case "brown": return new Color(198f/255f, 89f/255f, 17f/255f, 255f/255f);
				case "yello_green": return new Color(146f/255f, 208f/255f, 80f/255f, 255f/255f);
				case "light_blue": return new Color(0f/255f, 176f/255f, 240f/255f, 255f/255f);
				case "purple": return new Color(255f/255f, 0f/255f, 255f/255f, 255f/255f);
			}

			// This fallback is the same value as the "black" case.
			return new Color(0f, 0f, 0f, 1f);
		}
	}
}
