/*
 * Maps LayerNameType values to Unity layer names and, through LayerMask.NameToLayer, to layer
 * indices; any value without a case falls back to Default.
 */
using UnityEngine;

namespace Gemini
{
    public static class LayerNameTypeEx
	{
		/// <summary>
		/// 種別 → レイヤ名へ変換する
		/// </summary>
		/// <param name="type">種別</param>
		/// <returns>変換結果</returns>
		public static string GetLayerName(this LayerNameType type)
		{
			switch (type)
			{
				case LayerNameType.Default:
					return "Default";
				case LayerNameType.UI:
					return "UI";
				case LayerNameType.UIBackground:
					return "UIBackground";
				case LayerNameType.GachaAnimation:
					return "GachaAnimation";
				case LayerNameType.UIScenario:
					return "UIScenario";
				case LayerNameType.Screen:
					return "Screen";
				case LayerNameType.UIOption:
					return "UIOption";
				default:
					return "Default";
			}
		}

		/// <summary>
		/// 種別 → レイヤに変換する
		/// </summary>
		/// <param name="type">変換元</param>
		/// <returns>変換結果</returns>
		public static int GetLayer(this LayerNameType type)
		{
			// NameToLayer returns -1 when no layer with that name is defined in the project's
			// layer settings, so the index depends on project configuration.
			return LayerMask.NameToLayer(type.GetLayerName());
		}
	}
}
