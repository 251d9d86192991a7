/*
 * Fills the guardian details view from a BattleGuardian. It adds a guardian icon under iconParent
 * with its button made non-interactive, then sets the name, the four stats, and the burst medal
 * name and description.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
	public class BattleGuardianConfirmContent : MonoBehaviour
	{
		[SerializeField]
		RectTransform iconParent = null;

		[SerializeField]
		Text nameText = null;

		[SerializeField]
		Text hpText = null;

		[SerializeField]
		Text attackText = null;

		[SerializeField]
		Text defenceText = null;

		[SerializeField]
		Text activityText = null;

		[SerializeField]
		Text skillNameText = null;

		[SerializeField]
		Text skillDescriptionText = null;

		[SerializeField]
		RectTransform descriptionContent = null;

		public void Initialize(BattleGuardian g)
		{
			var icon = GuardianIcon.GetInstance(g.Entity.GetGuardian(), iconParent, GuardianIcon.UsingSituation.Battle);
			icon.IconButton.interactable = false;
			nameText.text = g.GuardianName;
			hpText.text = g.Entity.Guardian.HitPoint.ToString();
			attackText.text = g.Entity.Guardian.Attack.ToString();
			defenceText.text = g.Entity.Guardian.Defense.ToString();
			activityText.text = g.Entity.Guardian.Activity.ToString();
			skillNameText.text = g.Entity.BurstMedal.Name;
			skillDescriptionText.text = g.Entity.BurstMedal.Description;
			// After the description is set, the scroll content and the description text rect both
			// take the text's preferred height, so their heights follow the description's length.
			descriptionContent.sizeDelta = new Vector2(descriptionContent.sizeDelta.x, skillDescriptionText.preferredHeight);
			RectTransform rt = skillDescriptionText.GetComponent<RectTransform>();
			rt.sizeDelta = new Vector2(rt.sizeDelta.x, skillDescriptionText.preferredHeight);
		}
	}
}
