/*
 * Exposes one serialized Text field through a read-only property, for other code to set.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
	public class FriendHeaderPanel : MonoBehaviour
	{
		[SerializeField] private Text friendNum;

		public Text FriendNum => friendNum;
	}
}
