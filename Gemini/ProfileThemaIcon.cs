/*
 * Theme icon in the theme setting list. Initialize sets the sample sprite and the name label and
 * shows the new and currently-set badges. Selecting hides the new badge and shows the selection
 * highlight, and unselecting hides the highlight again.
 */
using GeServerAgent.Model.Entity.ViewModel.Profile.Item;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

 namespace Gemini {
	public class ProfileThemaIcon : IconBase {
		
		[SerializeField] private Image themaImage = null;
		[SerializeField] private Text themaText = null;
		[SerializeField] private Image newIcon = null;
		[SerializeField] private Image settingIcon = null;

		public void Initialize(Sprite iconSprite , string name, bool isNew, bool isSetting){
			themaImage.sprite = iconSprite;
			themaText.text = name;
			newIcon.gameObject.SetActive(isNew);
			settingIcon.gameObject.SetActive(isSetting);
		}

        protected override void OnSelect() {
            // The new badge stays hidden after the first selection; only Initialize can show it
            // again.
            newIcon.gameObject.SetActive(false);
            selectedImage.gameObject.SetActive(true);
        }

        protected override void OnUnselect() {
            selectedImage.gameObject.SetActive(false);
        }
	}
}
