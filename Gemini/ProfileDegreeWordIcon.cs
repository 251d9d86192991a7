/*
 * Icon for one title word in the profile title list, holding its text, color and id. After
 * InitializeRemoveIcon it becomes the entry that clears the title instead. Selecting it shows the
 * selected frame and hides the new badge.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
	/// <summary>
	/// プロフィール画面の称号部分
	/// </summary>
	class ProfileDegreeWordIcon : IconBase
	{
		[SerializeField]
		private Image degreeFrameImage;
		[SerializeField]
		private Image degreeRemoveImage;
		[SerializeField]
		private Text degreeText;
		private long degreeWordId;
		[SerializeField]
		private Outline wordOutLine;
		[SerializeField]
		private Image newIcon;
		[SerializeField]
		private Image settingIcon;
		private bool isRemoveWord; // 称号解除用アイコンかどうか

		public Text _degreeText
		{
			get
			{
				return degreeText;
			}
		}

		public long _degreeWordId
		{
			get
			{
				return degreeWordId;
			}
		}
		public bool _isRemoveWord
		{
			get
			{
				return isRemoveWord;
			}
		}

		public void Initialize(long wordId,string word, Color textColor, bool isNew, bool isSetting)
		{
			degreeText.text = word;
			degreeText.color = textColor;
			degreeWordId = wordId;
			newIcon.gameObject.SetActive(isNew);
			settingIcon.gameObject.SetActive(isSetting);
		}



		/// <summary>
		/// プロフィール画面の称号に使う、称号を削除するためのアイコン
		/// </summary>
		public void InitializeRemoveIcon(bool isSetting)
		{
			degreeFrameImage.gameObject.SetActive(false);
			degreeRemoveImage.gameObject.SetActive(true);
			// The button's transitions act on its target graphic, so the target is moved to the
			// remove image that replaces the hidden frame.
			IconButton.targetGraphic = degreeRemoveImage;
			settingIcon.gameObject.SetActive(isSetting);
			isRemoveWord = true;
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
