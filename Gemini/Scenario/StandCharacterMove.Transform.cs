using UnityEngine;

namespace Gemini.Scenario
{
	public partial class StandCharacterMove
	{
		/// <summary>
		/// A stand moves by its RectTransform; any other transform counts as none.
		/// </summary>
		public override void MoveCharacter(Transform transform, float moveTime, Vector2 movePos)
		{
			MoveCharacter(transform as RectTransform, moveTime, movePos);
		}
	}
}
