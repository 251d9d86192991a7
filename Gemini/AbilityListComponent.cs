/*
 * Shows a set of abilities as a short icon list and opens a detail dialog for whichever icon is
 * clicked. Initialize first awaits the icon list deployed through the shared prefab cache, then
 * adds one icon per id in input order. Each icon's click handler deploys a dialog panel, fills it
 * with that ability's description, and undeploys the panel when it is closed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;

using Gemini.Resource.Cache;

namespace Gemini
{
    /// <summary>
    /// 汎用的なアビリティリストのコンポーネント
    /// </summary>
    public class AbilityListComponent : DeployableComponentBase
    {
        [SerializeField]
        private AbilityFoldableList abilityListPrefab;

        [SerializeField]
        private ScrollRect scroll;

        List<AbilityFoldableList> lists = new List<AbilityFoldableList>();

        [SerializeField]
        private UnitDetailAbilityInfoDialogPanel unitDetailAbilityInfoDialogPanelPrefab;
        private AbilityIconList _iconList;

        List<AbilityIcon> abilityInstanceList = new List<AbilityIcon>();

        public async Task Initialize(IEnumerable<long> abilityIds)
        {
            var layout = new ListLayoutOption()
            {
                Width = 520,
                MarginTop = 30,
                MarginLeft = 5,
                MarginBottom = 20,
                SpacingScrollbarForSide = 12
            };
            // _iconList is only set once this await completes, so SetAbilityList must not run
            // before it.
            _iconList = await ListPrefabCache.Instance.DeployAbilityIconList(this, layout, null);
            _iconList.IsShort = true;
            foreach (var a in abilityIds)
            {
                SetAbilityList(a);
            }
        }

        private void SetAbilityList(long abilityId)
        {
            var ability = AbilityService.Instance.GetAbility(abilityId);
            abilityInstanceList.Add(_iconList.AddIcon(ability));

            // The handler closes over the ability fetched in this call, so each icon opens the
            // dialog for its own ability.
            abilityInstanceList.Last().detailClick = async () =>
            {
                //詳細ダイアログ
                var panel = await unitDetailAbilityInfoDialogPanelPrefab.Deploy<UnitDetailAbilityInfoDialogPanel>(unitDetailAbilityInfoDialogPanelPrefab, this, new LayoutOption(), transform);
                panel.AddAbilityDescriptionText(ability);
                panel.Bind();
                panel.OnClickClose = () =>
                {
                    panel.Undeploy(true);
                };
            };
        }

        public override void OnUndeploy()
        {
            // Once this reference is dropped, Initialize has to deploy the icon list again before
            // any icons can be added.
            _iconList = null;
        }

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            return Task.CompletedTask;
        }
    }
}
