/*
 * Maps item parameter types to Japanese display labels through a static lookup table.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

namespace Gemini
{
	public class ItemParameterText
	{
		private static Dictionary<ItemParameterType, string> _textMap = new Dictionary<ItemParameterType, string>()
		{
			{ ItemParameterType.TotalPower, "総合力" },
			{ ItemParameterType.UncapCount, "限界突破" },
            { ItemParameterType.HP, "HP" },
			{ ItemParameterType.Attack, "攻撃力" },
			{ ItemParameterType.Deffence, "防御力" },
			{ ItemParameterType.Activity, "移動力" },
			{ ItemParameterType.PlusValue, "プラス値" },
			{ ItemParameterType.Rarity, "レアリティ" },
		};

		public static string GetName( ItemParameterType type )
		{
			if ( _textMap.TryGetValue( type, out var value ) )
			{
				return value;
			}

			// A type with no entry falls back to its enum identifier, so newly added members still
			// show some text.
			return type.ToString();
		}
	}
}
