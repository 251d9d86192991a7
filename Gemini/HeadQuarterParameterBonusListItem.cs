/*
 * Shows one temple's image, icon, name, level and the four stat bonuses from its level spec, as
 * text such as "Lv.3" and "+20".
 */
using UnityEngine;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.HeadQuarter;
using UnityEngine.UI;

namespace Gemini
{
    public class HeadQuarterParameterBonusListItem : MonoBehaviour
    {
        [SerializeField]
        Image image;
        [SerializeField]
        Image iconImage;
        [SerializeField]
        Text nameText;
        [SerializeField]
        Text levelText;
        [SerializeField]
        Text hpText;
        [SerializeField]
        Text attackText;
        [SerializeField]
        Text defenceText;
        [SerializeField]
        Text activityText;

        public void Initialize(HeadQuarterPlace place)
        {
            // These sprites are set only by HeadQuarterPlace.LoadResourceAsync, so they are null
            // if that has not finished for this place.
            image.sprite = place.FacilityImage;
            iconImage.sprite = place.FacilityIcon;
            nameText.text = place.FacilityEntity.Name;
            levelText.text = "Lv." + place.Entity.FacilityLevel;

            // A spec that is not a temple spec, or no spec at all, shows every bonus as "+0".
            var spec = place.FacilitySpecEntity as HeadQuarterTempleFacilitySpecEntity;
            hpText.text = "+" + (spec == null ? 0 : spec.HpBonus);
            attackText.text = "+" + (spec == null ? 0 : spec.AttackBonus);
            defenceText.text = "+" + (spec == null ? 0 : spec.DefenceBonus);
            activityText.text = "+" + (spec == null ? 0 : spec.ActivityBonus);
        }
    }
}
