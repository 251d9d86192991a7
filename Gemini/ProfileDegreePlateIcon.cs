/*
 * Icon for one profile plate that shows the plate sprite with badges for new and currently set.
 * Selecting it hides the new badge and shows the selection frame, and only Initialize can show the
 * new badge again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// プロフィール編集画面のプレート画像部分
    /// </summary>
    class ProfileDegreePlateIcon : IconBase
    {
		[SerializeField]
		private Image plateImage;

		[SerializeField]
		private Image newIcon;
		[SerializeField]
		private Image settingIcon;

        public void Initialize(long plateId, Sprite sprite, bool isNew, bool isSetting)
        {
			plateImage.sprite = sprite;
			newIcon.gameObject.SetActive(isNew);
			settingIcon.gameObject.SetActive(isSetting);
        }

		protected override void OnSelect()
		{
			newIcon.gameObject.SetActive(false);
			selectedImage.gameObject.SetActive(true);
		}

		protected override void OnUnselect()
		{
			selectedImage.gameObject.SetActive(false);
		}
	}
}
