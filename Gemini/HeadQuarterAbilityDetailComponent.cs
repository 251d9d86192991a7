/*
 * Lists the headquarters facilities that grant abilities, each followed by a folded section per
 * ability, and filters them by ability category. Initialize builds everything once and records,
 * for each facility, which categories its abilities touch. The three toggles then show only the
 * matching facilities, while the switch button flips whether ability sections are shown, using the
 * most recently selected category. Both paths combine the same two pieces of state, so a section
 * is visible only when its facility matches the category and details are switched on.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.Define;

using Gemini.Resource.Cache;

using UniRx;

namespace Gemini
{
    public class HeadQuarterAbilityDetailComponent : MonoBehaviour
    {
        [SerializeField]
        private Toggle battleToggle;
        [SerializeField]
        private Toggle explorerToggle;
        [SerializeField]
        private Toggle systemToggle;
        [SerializeField]
        private Button switchButton;
        [SerializeField]
        private ScrollRect scroll;
        [SerializeField]
        private HeadQuarterAbilityDetailFacilityItem facilityItemPrefab;
        [SerializeField]
        private AbilityFoldableList abilityListPrefab;

        AbilityType abilityType;
        bool showAbilityDetail;

        class PlaceItem
        {
            public HeadQuarterAbilityDetailFacilityItem item;
            public List<AbilityFoldableList> lists = new List<AbilityFoldableList>();
            /// <summary>
            /// Indexed by the AbilityType value cast to int, so its length of 3 matches the three
            /// enum members.
            /// </summary>
            public bool[] isVisible = new bool[3];
        }

        List<PlaceItem> placeItems = new List<PlaceItem>();

        public void Initialize(HeadQuarterModel hq)
        {
            // Only places with a facility and at least one ability are kept, ordered by facility
            // type.
            var places = hq.Places.Where(p => p.HasFacility && p.FacilitySpecEntity.Abilities.Count > 0).OrderBy(p => p.FacilityEntity.FacilityType);
            foreach(var place in places)
            {
                var item = new PlaceItem();
                item.item = Instantiate(facilityItemPrefab, scroll.content);
                item.item.Initialize(place);

                foreach (var ability in place.FacilitySpecEntity.Abilities.Select(a => AbilityService.Instance.GetAbility(a.AbilityId)))
                {
                    if(ability.BattleSpecs.Count > 0)
                    {
                        item.isVisible[(int)AbilityType.Battle] = true;
                    }
                    if (ability.BattleMapSpecs.Count > 0)
                    {
                        item.isVisible[(int)AbilityType.Explorer] = true;
                    }
                    // The System category covers system, headquarters and craft specs together.
                    if (ability.SystemSpecs.Count > 0 || ability.HeadQuarterSpecs.Count > 0 || ability.CraftSpecs.Count > 0)
                    {
                        item.isVisible[(int)AbilityType.System] = true;
                    }
                    // Sections are instantiated under the same scroll content right after their
                    // facility item, so the hierarchy reads as facility, its abilities, then the
                    // next facility.
                    var list = Instantiate(abilityListPrefab, scroll.content);
                    list.Initialize(ability.AbilityId);
                    list.Fold();
                    item.lists.Add(list);
                }

                placeItems.Add(item);
            }

            // Only a toggle turning on triggers ShowAbility, so turning one off does nothing here.
            battleToggle.OnValueChangedAsObservable().Where(b => b).Subscribe(_ => ShowAbility(AbilityType.Battle));
            explorerToggle.OnValueChangedAsObservable().Where(b => b).Subscribe(_ => ShowAbility(AbilityType.Explorer));
            systemToggle.OnValueChangedAsObservable().Where(b => b).Subscribe(_ => ShowAbility(AbilityType.System));

            switchButton.OnClick(_ =>
            {
                // abilityType starts at Battle, the enum default, so switching before any toggle
                // fires filters by Battle.
                showAbilityDetail = !showAbilityDetail;
                foreach(var item in placeItems)
                {
                    var isVisible = item.isVisible[(int)abilityType];
                    foreach(var list in item.lists)
                    {
                        list.gameObject.SetActive(isVisible & showAbilityDetail);
                    }
                }
            }, 0.5f, null);
        }

        private void ShowAbility(AbilityType abilityType)
        {
            this.abilityType = abilityType;
            foreach(var item in placeItems)
            {
                var isVisible = item.isVisible[(int)abilityType];
                item.item.gameObject.SetActive(isVisible);
                foreach(var list in item.lists)
                {
                    list.gameObject.SetActive(isVisible && showAbilityDetail);
                }
            }
        }

        enum AbilityType
        {
            Battle,
            Explorer,
            System,
        }
    }
}
