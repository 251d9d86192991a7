/*
 * Shows a facility's current and next-level stats, abilities and upgrade time, and starts the
 * upgrade after a material confirmation. Bind listens for dialog-show events carrying
 * HeadQuarterEnhanceLayerArgs and looks up the construction entry for the next level. It passes
 * that entry to SetFacilityInfo, which fills the panels. The place and construction captured on
 * each showing are read later by the construct button. Its confirm dialog initializes
 * HeadQuarterMaterialConfirmComponent with that construction and, on accept, awaits the upgrade
 * while input blocking is forced on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeServerAgent;
using GeServerAgent.Model.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.HeadQuarter;
using Gemini.Resource.Cache;

namespace Gemini
{
    /// <summary>
    /// Payload routed through OnShowDialog; it carries the facility whose upgrade is being offered.
    /// </summary>
    public class HeadQuarterEnhanceLayerArgs
    {
        public HeadQuarterPlace place;

        public HeadQuarterEnhanceLayerArgs(HeadQuarterPlace place)
        {
            this.place = place;
        }
    }

    public class HeadQuarterEnhanceLayer : DeployerBinder
    {
        [SerializeField] private Image iconImage;
        [SerializeField] private Text nameText;
        [SerializeField] private Text levelText;
        [SerializeField] private Text nextLevelText;

        [SerializeField] private GameObject templePanel;
        [SerializeField] private Text hpBonusText;
        [SerializeField] private Text attackBonusText;
        [SerializeField] private Text defenceBonusText;
        [SerializeField] private Text activityBonusText;

        [SerializeField] private Text nextHpBonusText;
        [SerializeField] private Text nextAttackBonusText;
        [SerializeField] private Text nextDefenceBonusText;
        [SerializeField] private Text nextActivityBonusText;

        [SerializeField] private Text noAbilityText;
        [SerializeField] private Text nextNoAbilityText;

        [SerializeField] private GameObject productionPanel;
        [SerializeField] private Text productionText;
        [SerializeField] private Text storageText;

        [SerializeField] private Text nextProductionText;
        [SerializeField] private Text nextStorageText;

        [SerializeField] private Text timeText;
        [SerializeField] private Button closeButton;
        [SerializeField] private Button constructButton;

        [SerializeField] private HeadQuarterMaterialConfirmComponent confirmPrefab;

        [SerializeField] private GameObject headQuarterEnhancePanel;
        [SerializeField] private AbilityFoldableList abilityListPrefab;
        [SerializeField] private ScrollRect abilityListScroll;
        [SerializeField] private ScrollRect nextAbilityListScroll;

        /// <summary>
        /// Ability list entries for both the current-level and next-level columns, rebuilt from
        /// scratch on each SetFacilityInfo call.
        /// </summary>
        private List<AbilityFoldableList> abilityLists = new List<AbilityFoldableList>();
        private DialogDimmerButton _dimmer;

        public override void Bind(SceneModel model)
        {
            var hq = model.FindModel<HeadQuarterModel>();
            
            var layer = GetComponent<ViewLayer>();
            // Set on each showing and read by the construct handler, so confirming upgrades the
            // place that was last displayed.
            HeadQuarterPlace place = null;
            HeadQuarterConstructionEntity construction = null;

            model.View.OnShowDialog.Where(a => a.args is HeadQuarterEnhanceLayerArgs)
                .Select(a => (HeadQuarterEnhanceLayerArgs) a.args)
                .Subscribe(async args =>
                {
                    // Deployed once on the first showing and reused afterwards; a click on it
                    // hides the layer.
                    if (null == _dimmer)
                    {
                        _dimmer = await DialogPrefabCache.Instance.DeployDialogDimmerButton(this);
                        _dimmer.OnClick = () => { layer.Hide(); };
                    }

                    place = args.place;

                    // Construction data is looked up for the level after the current one, since
                    // that is the level the upgrade produces.
                    construction =
                        ServerProvider.Model.HeadQuarter.FindConstruction(place.Entity.FacilityId.Value,
                            place.Entity.FacilityLevel + 1);

                    SetFacilityInfo(args.place, construction);
                    if (ScreenUtil.ScreenIsWiderAspectThan(16, 9)) headQuarterEnhancePanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                    layer.Show();
                })
                .AddTo(Disposables);

            closeButton.OnClick(b => { layer.Hide(); });
            constructButton.OnClick(b =>
            {
                // 増築素材確認
                model.View.ShowConfirmDialog("消費素材確認", confirmPrefab.gameObject,
                    // 増築
                    async () =>
                    {
                        // The previous blocking state is saved and restored rather than reset to
                        // false, so a block set by an outer caller survives the upgrade. The layer
                        // hides before the await, so it is gone while the request runs.
                        bool beforeBlockerState = model.View.NonAnimationBlock;
                        model.View.NonAnimationBlock = true;
                        layer.Hide();
                        await hq.Enhance(place);
                        model.View.NonAnimationBlock = beforeBlockerState;
                    },
                    () => { },
                    (obj, ok, close) => { obj.GetComponent<HeadQuarterMaterialConfirmComponent>().Initialize(hq, construction); }
                );
            });
        }

        public void SetFacilityInfo(HeadQuarterPlace place,
            HeadQuarterConstructionEntity construction)
        {
            // The current spec comes from the place itself and the next one from the server model
            // at FacilityLevel + 1; both are read below for bonuses and abilities.
            var facility = place.FacilitySpecEntity;
            var next = ServerProvider.Model.HeadQuarter.FindFacilitySpec(place.Entity.FacilityId.Value,
                place.Entity.FacilityLevel + 1);

            iconImage.sprite = place.FacilityIcon;
            nameText.text = place.FacilityEntity.Name;
            levelText.text = $"Lv.{place.Entity.FacilityLevel}";
            nextLevelText.text = $"Lv.{place.Entity.FacilityLevel + 1}";

            var colorText = Color.white;
            // Highlight colour for next-level values that strictly exceed the current ones.
            var colorHighlight = new Color(1f, 0.922f, 0.051f);

            if (place.FacilityEntity.FacilityType == HeadQuarterFacilityType.Shelter)
            {
                templePanel.SetActive(true);
                productionPanel.SetActive(false);

                // Shelter facilities carry temple spec entities, so both specs are cast to read
                // their four stat bonuses.
                var shelter = (HeadQuarterTempleFacilitySpecEntity) facility;
                var nextShelter = (HeadQuarterTempleFacilitySpecEntity) next;

                hpBonusText.text = $"+{shelter.HpBonus}";
                attackBonusText.text = $"+{shelter.AttackBonus}";
                defenceBonusText.text = $"+{shelter.DefenceBonus}";
                activityBonusText.text = $"+{shelter.ActivityBonus}";

                nextHpBonusText.text = $"+{nextShelter.HpBonus}";
                nextAttackBonusText.text = $"+{nextShelter.AttackBonus}";
                nextDefenceBonusText.text = $"+{nextShelter.DefenceBonus}";
                nextActivityBonusText.text = $"+{nextShelter.ActivityBonus}";

                // Equal or lower next values keep the plain colour, e.g. HpBonus going from 5 to 5
                // stays white, while 5 to 8 is highlighted.
                nextHpBonusText.color = nextShelter.HpBonus > shelter.HpBonus ? colorHighlight : colorText;
                nextAttackBonusText.color = nextShelter.AttackBonus > shelter.AttackBonus
                    ? colorHighlight
                    : colorText;
                nextDefenceBonusText.color = nextShelter.DefenceBonus > shelter.DefenceBonus
                    ? colorHighlight
                    : colorText;
                nextActivityBonusText.color = nextShelter.ActivityBonus > shelter.ActivityBonus
                    ? colorHighlight
                    : colorText;
            }
            else
            {
                // Other facility types show the same stat panel, with every current and next bonus
                // set to +0.
                templePanel.SetActive(true);
                productionPanel.SetActive(false);

                hpBonusText.text = nextHpBonusText.text = "+0";
                attackBonusText.text = nextAttackBonusText.text = "+0";
                defenceBonusText.text = nextDefenceBonusText.text = "+0";
                activityBonusText.text = nextActivityBonusText.text = "+0";
            }

            // Entries from the previous showing are destroyed first, so both columns hold only
            // this facility's abilities.
            abilityLists.ForEach(l => Destroy(l.gameObject));
            abilityLists.Clear();

            // The placeholder text appears only when the spec lists no abilities.
            noAbilityText.gameObject.SetActive(!facility.Abilities.Any());
            foreach (var ability in facility.Abilities)
            {
                var go = Instantiate(abilityListPrefab, abilityListScroll.content);
                go.Initialize(ability.AbilityId);
                abilityLists.Add(go);
            }

            nextNoAbilityText.gameObject.SetActive(!next.Abilities.Any());
            foreach (var ability in next.Abilities)
            {
                var go = Instantiate(abilityListPrefab, nextAbilityListScroll.content);
                go.Initialize(ability.AbilityId);
                abilityLists.Add(go);
            }

            // ConstructionTime is in seconds and is printed as total hours, minutes and seconds,
            // e.g. 3725 gives 1:02:05 and 90000 gives 25:00:00, since hours are not wrapped at a
            // day.
            var time = TimeSpan.FromSeconds(construction.ConstructionTime);
            timeText.text = $"{(int) time.TotalHours}:{time.Minutes:00}:{time.Seconds:00}";
        }
    }
}
