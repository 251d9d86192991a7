/*
 * Shows a unit's usable abilities and its medal skills under two tabs, with one view visible at a
 * time. OnDeploy creates the tab menu once, subscribes its active index to ShowAbility or
 * ShowMedalSkill, and deploys the medal detail component, so Show must come after it. Show resets
 * to the Ability tab, rebuilds one foldable list per ability inside the scroll content, loads the
 * medal detail for the unit and scrolls both views to the top. The built ability lists are kept in
 * a field so the next Show destroys them before building new ones.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Ability;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using static GeServerAgent.ServerProvider;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Party
{
    public class LimitBreakSkillPanel : DeployableComponentBase
    {
        /// <summary>
        /// Values match the tab indices of the menu, in the same order as the labels passed to
        /// Initialize.
        /// </summary>
        public enum Tab
        {
            Ability,
            MedalSkill,
        }

        private HorizontalTabMenu _tabMenu;
        [SerializeField]
        private ScrollRect _abilityScroll;
        [SerializeField]
        private UnitMedalDetailComponent unitMedalComponentPrefab;
        private UnitMedalDetailComponent _unitMedalDetail;
        private UnitEntity currentUnit;
        /// <summary>
        /// Foldable lists built for the current unit, kept so ClearAbilities can destroy them
        /// before a rebuild.
        /// </summary>
        private List<FoldableList> abilities = new List<FoldableList>();

        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            var partyModel = this.SceneModel.FindModel<PartyPageModel>();
            if (_tabMenu == null)
            {
                _tabMenu = await Resource.Cache.CommonComponentPrefabCache.Instance.DeployHorizontalTabMenu(this, new LayoutOption
                {
                    MarginTop = 155,
                    MarginLeft = 39,
                    UseCenterAnchor = true
                });

                _tabMenu.Initialize(new List<string>() { "アビリティ", "メダルスキル" });
                // Index values other than the two tabs are ignored.
                _tabMenu.OnActiveTabIndex.Subscribe(tabIndex =>
                {
                    switch (tabIndex)
                    {
                        case (int)Tab.Ability:
                            ShowAbility();
                            break;
                        case (int)Tab.MedalSkill:
                            ShowMedalSkill();
                            break;
                    }
                });

                _tabMenu.ActiveTabIndex = (int)Tab.Ability;
            }

            // Unlike the tab menu, the medal detail is deployed on every OnDeploy call and the
            // field is overwritten.
            _unitMedalDetail = await unitMedalComponentPrefab.Deploy<UnitMedalDetailComponent>(
                unitMedalComponentPrefab,
                this,
                new LayoutOption
                {
                    MarginLeft = 40,
                    MarginTop = 103,
                    Height = 381,
                });
        }

        /// <summary>
        /// The tab is reset first and ShowAbility is called after loading, so the ability view is
        /// the visible one once the unit is loaded; a verticalNormalizedPosition of 1 is the top of
        /// a ScrollRect.
        /// </summary>
        public async void Show(UnitEntity unit)
        {
            _tabMenu.ActiveTabIndex = (int)Tab.Ability;
            // currentUnit must be set before CreateAbilities, which reads its UsableAbilities.
            currentUnit = unit;
            await CreateAbilities();
            await _unitMedalDetail.LoadUnitAsync(unit);
            ShowAbility();
            _abilityScroll.verticalNormalizedPosition = 1;
            _unitMedalDetail.GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = 1;
        }

        /// <summary>
        /// The null-conditional calls let this run from the tab subscription even before
        /// _unitMedalDetail is deployed.
        /// </summary>
        private void ShowAbility()
        {
            _abilityScroll?.gameObject.SetActive(true);
            _unitMedalDetail?.gameObject.SetActive(false);
        }

        private void ShowMedalSkill()
        {
            _abilityScroll?.gameObject.SetActive(false);
            _unitMedalDetail?.gameObject.SetActive(true);
        }

        /// <summary>
        /// Builds everything synchronously and returns a completed task, so awaiting it does not
        /// yield.
        /// </summary>
        private Task CreateAbilities()
        {
            ClearAbilities();
            foreach (var ability in currentUnit.UsableAbilities)
            {
                var specs = ability.GetAllSpecs();
                MakeAbilityList(ability.Name, specs);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Creates one section titled with the ability name under the scroll content, adds one
        /// detail row per spec with its description and atlas icon, and records the section for
        /// later clearing.
        /// </summary>
        private FoldableList MakeAbilityList(string abilityName, IEnumerable<IAbilitySpec> specs)
        {
            var foldableList = Instantiate(
                Resource.Cache.CommonComponentPrefabCache.Instance.FoldableList,
                _abilityScroll.content);

            foldableList.SetTitle(abilityName);

            foreach (var spec in specs)
            {
                var detail = Instantiate(
                    Resource.Cache.CommonComponentPrefabCache.Instance.AbilityDetail,
                    foldableList.Content);

                detail.EffectDetail = spec.Description;
                detail.AbilityIcon.sprite = Resource.Cache.SpriteAtlasCache.Instance.AbilityIconAtlas
                                                                                     .GetSprite(spec.IconResourceId);
            }

            // Layout runs only after all detail rows are added.
            foldableList.DoLayout();
            abilities.Add(foldableList);
            return foldableList;
        }

        private void ClearAbilities()
        {
            if (abilities == null)
            {
                return;
            }
            foreach (var ability in abilities)
            {
                // Null entries, including objects already destroyed elsewhere, are skipped; the
                // list is emptied either way.
                if (ability != null)
                {
                    Destroy(ability.gameObject);
                }
            }
            abilities.Clear();
        }

        public override void OnUndeploy()
        {
            // 他で処理しているのでここでの解放処理は不要
        }

    }
}
