/*
 * Builds one collapsible section for a single ability: the ability's name becomes the section
 * title, and one detail row is instantiated under the list's content for each of the ability's
 * specs. The list is then re-laid out, and Fold and Expand simply forward to the wrapped list.
 */
using UnityEngine;
using GeServerAgent.Model.Service;

namespace Gemini
{
    public class AbilityFoldableList : MonoBehaviour
    {
        [SerializeField]
        private FoldableList foldableList;

        //能力１つ分のリストとなるパーツの設定
        [SerializeField]
        private AbilityDetail abilityDetailPrefab;

        public void Initialize(long abilityId)
        {
            var ability = AbilityService.Instance.GetAbility(abilityId);

            foldableList.SetTitle(ability.Name);

            var specs = ability.GetAllSpecs();

            foreach (var spec in specs)
            {
                AbilityDetail detailInstance = Instantiate(
                    abilityDetailPrefab,
                    foldableList.Content
                );
                detailInstance.Initialize(spec);
            }

            foldableList.DoLayout();
        }

        public void Fold()
        {
            foldableList.Fold();
        }

        public void Expand()
        {
            foldableList.Expand();
        }
    }
}
