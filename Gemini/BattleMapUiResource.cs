using System;
using UnityEngine;

namespace Gemini
{
	[Serializable]
	public class BattleMapUiResource
	{
		/// <summary>
		/// メインボタン
		/// </summary>
		[SerializeField] private Sprite mainButton;

		/// <summary>
		/// サブボタン
		/// </summary>
		[SerializeField] private Sprite subButton;

		/// <summary>
		/// ボタン画像を取得する
		/// </summary>
		public Sprite GetButton(bool isMain)
		{
			if (isMain)
			{
				// Either sprite can be null if it is left unassigned in the inspector.
				return mainButton;
			}
			return this.subButton;
		}
	}
}
