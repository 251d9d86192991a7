/*
 * Fills a panel with one medal's name, a description trimmed with "..." to fit, a level shown only
 * for burst medals, and its image in every image slot. addMedalCount is 1-based and turns on a
 * single extra image; for example, 2 turns on element 1. SetMedal never hides extra images from
 * earlier calls, so HideAddMedalImage is what clears them. A non-zero count must not exceed the
 * list size.
 */
using System.Collections.Generic;
using GeServerAgent.Model.Entity.ViewModel.BattleMedal;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Gemini
{
	public class BattleMedalPanel : MonoBehaviour
	{
		[SerializeField] private SkillMedalImage[] skillMedalImages;
		[SerializeField] private Text nameText;
		[SerializeField] private Text levelText;
		[SerializeField] private Text descriptionText;
		[SerializeField] private Button detailButton;
		[SerializeField] private List<Image> addMedalImageList = new List<Image>();
		public MedalEntity Medal { get; private set; }
		public Button DetailButton => detailButton;
		
		public void SetMedal(MedalEntity medal, bool isGoodAt, int addMedalCount = 0)
		{
			Medal = medal;
			nameText.text = medal.Name;
			descriptionText.text = medal.Description;
			descriptionText.OmitOverflow("...");
			this.levelText.text = string.Format("Lv.{0}/5", medal.Level);
			this.levelText.gameObject.SetActive(medal.IsBurstMedal);

			if (addMedalCount != 0)
			{
				this.addMedalImageList[addMedalCount - 1].gameObject.SetActive(true);
			}

			foreach (var image in skillMedalImages)
			{
				image.LoadMedal(medal, false, isGoodAt);
			}
		}
		public void HideAddMedalImage()
		{
			foreach(var h in addMedalImageList)
			{
				h.gameObject.SetActive(false);
			}
		}
	}
}
