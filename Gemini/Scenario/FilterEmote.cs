/*
 * Maps a filter name to grayscale and tint values on an emote player.
 */
using UnityEngine;

namespace Gemini.Scenario
{
	public class FilterEmote
	{
		private string filterName;

		public FilterEmote(string filterName)
		{
			this.filterName = filterName;
		}

		public void UpdateEmoteColor(global::EmotePlayer emote)
		{
			var mainColor = Color.white;
			switch (filterName)
			{
				case "sepia":
					SetEmoteColor(emote, 1.0f, mainColor * ScenarioColorEffect.GetSepia());
					break;
				case "monochrome":
					SetEmoteColor(emote, 1.0f,mainColor);
					break;
				// Any name other than "sepia" or "monochrome" clears the filter: grayscale 0 and a
				// white tint.
				default:
					SetEmoteColor(emote, 0f, mainColor);
					break;
			}
		}
		private void SetEmoteColor(global::EmotePlayer emote,float grayscale,Color mainColor)
		{
			emote.grayscale = grayscale;
			emote.mainColor = mainColor;
		}
    }
}
