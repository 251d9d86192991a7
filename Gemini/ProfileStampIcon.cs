/*
 * Stamp icon in the stamp setting list. Initialize sets the sprite and shows the new and
 * currently-set badges. Selecting hides the new badge and shows the selection highlight, and
 * unselecting hides the highlight again.
 */
using GeServerAgent.Model.Entity.ViewModel.Profile.Item;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

 namespace Gemini {
	public class ProfileStampIcon : IconBase {
		
		[SerializeField] private Image themaImage = null;
		[SerializeField] private Image newIcon = null;
		[SerializeField] private Image settingIcon = null;

		public void Initialize(Sprite iconSprite , bool isNew, bool isSetting){
			themaImage.sprite = iconSprite;
			newIcon.gameObject.SetActive(isNew);
			settingIcon.gameObject.SetActive(isSetting);
		}

        protected override void OnSelect() {
            // Only Initialize turns the new badge back on, so it stays hidden after the first
            // selection.
            newIcon.gameObject.SetActive(false);
            selectedImage.gameObject.SetActive(true);
        }

        protected override void OnUnselect() {
            selectedImage.gameObject.SetActive(false);
        }
	}
}
