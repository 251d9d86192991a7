/*
 * Fills a row prefab with a friend's name and one info line that holds the total power and the
 * last-login text from the base class's GetLoginDescription. The append and cancel buttons are
 * only exposed here, for callers to wire.
 */
using GeServerAgent.Model.Entity.ViewModel.Friend;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
	public class FriendAppendPrefab:FriendPrefabBase
	{
		[SerializeField] private Text friendName;
		[SerializeField] private Text infoText;
		[SerializeField] private Image leaderImage;
		[SerializeField] private Image[] unitImages = new Image[5];

		[SerializeField] private Button appendButton;
		[SerializeField] private Button cancelButton;

		public Button AppendButton => appendButton;
		public Button CancelButton => cancelButton;

		public void SetFriend(FriendEntity friend)
		{
			friendName.text = friend.Name;
			infoText.text = $"総合力：{friend.TotalPow}　最終ログイン：{GetLoginDescription(friend)}";
		}
	}
}
