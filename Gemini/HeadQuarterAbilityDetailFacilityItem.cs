/*
 * Fills one facility row with its image, type icon, name and level, then adds one icon image under
 * effectBase for every spec of every ability the facility grants.
 */
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Service;

using Gemini.Resource.Cache;

namespace Gemini
{
    public class HeadQuarterAbilityDetailFacilityItem : MonoBehaviour
    {
        [SerializeField]
        private Image facilityImage;
        [SerializeField]
        private Image typeImage;
        [SerializeField]
        private Text nameText;
        [SerializeField]
        private Text levelText;
        [SerializeField]
        private RectTransform effectBase;

        public void Initialize(HeadQuarterPlace place)
        {
            facilityImage.sprite = place.FacilityImage;
            typeImage.sprite = place.FacilityIcon;
            nameText.text = place.FacilityEntity.Name;
            levelText.text = $"Lv.{place.Entity.FacilityLevel}";
            foreach(var a in place.FacilitySpecEntity.Abilities)
            {
                foreach(var s in AbilityService.Instance.GetAbility(a.AbilityId).GetAllSpecs())
                {
                    var e = new GameObject().transform;
                    e.SetParent(effectBase);
                    // SetParent keeps the world transform by default, so the scale is reset to one
                    // to stop the icon from taking on a compensating scale under a scaled parent.
                    e.localScale = Vector3.one;
                    e.gameObject.AddComponent<Image>().sprite = SpriteAtlasCache.Instance.AbilityIconAtlas.GetSprite(s.IconResourceId);
                }
            }
        }
    }
}
