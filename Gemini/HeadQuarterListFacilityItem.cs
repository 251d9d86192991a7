/*
 * Fills one headquarters facility list row: the icon sprite is fetched asynchronously from the
 * HeadQuarterModel's image manager, the texts show name and level, and the buttons lead to the
 * caller's level-up action and the facility info dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Gemini
{

	public class HeadQuarterListFacilityItem : MonoBehaviour
	{

		[SerializeField] Image IconImage;

		[SerializeField] Text nameText;

		[SerializeField] Text levelText;

		[SerializeField] Button levelUpButton;

		[SerializeField] Button infoButton;

		[SerializeField] GameObject templeLvUpLock;

		public void Initialize(SceneModel model, HeadQuarterPlace place, System.Action levelup)
		{
			Observable.ReturnUnit().Subscribe(async _ =>
			{
				var sprite = await model.FindModel<HeadQuarterModel>().ImageManager.GetFacilitySprite(place.FacilityEntity.ImageResourceId);
				// The sprite arrives after an await, so the row may already be destroyed by then;
				// Unity's null check skips the assignment in that case.
				if (IconImage != null)
				{
					IconImage.sprite = sprite;
					IconImage.preserveAspect = true;
				}
			}).AddTo(IconImage);

			nameText.text = place.FacilityEntity.Name;

			levelText.text = $"Lv.{place.Entity.FacilityLevel}";

			var levelUpButtonInteractable = place.IsEnhanceable;

			levelUpButton.SetInteractable(CommonButtonUtility.ButtonColor.Red, levelUpButtonInteractable);
			levelUpButton.interactable = levelUpButtonInteractable;
			// The click handler is attached only when the place is enhanceable, so a disabled
			// button has no action.
			if (levelUpButtonInteractable)
			{
				levelUpButton.OnClick(_ =>
				{
					levelup();
				});
			}

			if (templeLvUpLock != null)
			{
				templeLvUpLock.SetActive(place.IsEnhanceLocked);
			}

			infoButton.OnClick(_ => {
				model.View.ShowDialog(new HeadQuarterFacilityInfoLayerArgs(place));
			});
		}
	}
}
