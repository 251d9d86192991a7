/*
 * Fills one headquarters list row for a place being built or enhanced, then refreshes its
 * remaining-time label and progress slider on every frame update of its GameObject. The fast
 * construction button runs the caller's action, and the info button opens the facility info
 * dialog.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Gemini
{


	public class HeadQuarterListConstructionItem : MonoBehaviour
	{

		[SerializeField] Text nameText;

		[SerializeField] Text levelText;

		[SerializeField] Text nextLevelText;

		[SerializeField] Image enhanceIcon;

		[SerializeField] Image constructionIcon;

		[SerializeField] Text timeText;

		[SerializeField] Slider timeSlider;


		[SerializeField] Button fastConstructionButton;

		[SerializeField] Button infoButton;


		public void Initialize(SceneModel model,HeadQuarterPlace place, System.Action fastConstruct)
		{
			nameText.text = place.FacilityEntity.Name;

			levelText.text = place.Entity.FacilityLevel == 0 ? "-" : $"Lv.{place.Entity.FacilityLevel}";

			nextLevelText.text = $"Lv.{place.Entity.FacilityLevel + 1}";

			enhanceIcon.gameObject.SetActive(place.IsEnhancing);

			constructionIcon.gameObject.SetActive(place.IsConstructing);

			gameObject.UpdateAsObservable().Subscribe(_ => {

				var time = place.WaitingTime;

				// Zero or fewer seconds shows the completion text, more than 60 shows a
				// day/hour/minute countdown, and anything else shows the imminent text; e.g. 3700
				// s formats as 00日01時間01分, and exactly 60 s counts as imminent.
				timeText.text = time.TotalSeconds <= 0 ? 
				"完成！" : 
				time.TotalSeconds > 60 ?
				"完成まで " + place.WaitingTime.ToString("dd'日'hh'時間'mm'分'") : "まもなく完成";

				timeSlider.value = place.Progress;
			});

			fastConstructionButton.OnClick(_ => fastConstruct());

			infoButton.OnClick(_ =>
			{
				model.View.ShowDialog(new HeadQuarterFacilityInfoLayerArgs(place));
			});
		}
	}
}
