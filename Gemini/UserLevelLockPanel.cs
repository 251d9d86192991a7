/*
 * Locks a piece of content behind a player level. On Start or SetContentType it asks PlayerService
 * whether the content is unlocked and destroys itself if it is; otherwise it shows the unlock
 * level.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using GeServerAgent.Utility;

namespace Gemini
{
	public class UserLevelLockPanel : MonoBehaviour
	{
		[SerializeField] Text levelText = null;

		[SerializeField]
		ContentsType contentsType = 0;


		// Start is called before the first frame update
		void Start()
		{
			SetContentType(contentsType);
		}

		private bool TryUnlock()
		{
			if (PlayerService.Instance.IsUnlockedContents(contentsType))
			{
				gameObject.SetActive(false);
				// The panel is deactivated first because Destroy only takes effect at the end of
				// the frame.
				Destroy(gameObject);

				//アンロックされていたらパネル自身を削除
				return true;
			}
			return false;
		}

		public void SetContentType(ContentsType cType)
		{
			contentsType = cType;

			if (TryUnlock())
			{
				return;
			}

			var lv = PlayerService.Instance.GetContentsUnlockPlayerLevel(contentsType);
			// For example, a required level of 10 shows "レベル10で".
			levelText.text = $"レベル{lv}で";
		}
	}
}
