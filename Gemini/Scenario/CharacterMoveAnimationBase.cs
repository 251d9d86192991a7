using UnityEngine;

namespace Gemini.Scenario
{
	/// <summary>
	/// Moves a character (an emote's transform or a stand's RectTransform) by an offset over time.
	/// </summary>
	public abstract class CharacterMoveAnimationBase
	{
		public abstract void MoveCharacter(Transform transform, float moveTime, Vector2 movePos);
	}
}
