/*
 * Renders one squad row of the battle map party list: name, power, activity, unit and guardian
 * icons, the chosen route and the event icons along it. InitAsync fills the row from a unit group;
 * a null group instead shows the disabled overlay with messages chosen from the quest context. For
 * a real group it wires the detail, route selection and route detail buttons to dialogs. It then
 * subscribes to the group's route index, so every index change updates the route name, the button
 * sprite and the event icons. The subscription is disposed together with this row's game object.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Resource;
using System;
using static Gemini.UnitIcon;
using System.Linq;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using UniRx;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Utility;
using GeServerAgent.Security;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Entity.Define;

namespace Gemini
{
    public class BattleMapSquadListItem : DeployableComponentBase
    {
        [SerializeField] UnitRarityIconSet iconSet;
        /// <summary>
        /// Indexed by each unit's Index value, so it needs one slot for every position a group can
        /// hold.
        /// </summary>
        [SerializeField] RectTransform[] unitParents;
        [SerializeField] RectTransform guardianParent;
        [SerializeField] Text nameText;
        [SerializeField] Text powerText;
        [SerializeField] Text activityText;
        [SerializeField] Button detailButton;
        [SerializeField] Button routeButton;
        [SerializeField] Text routeText;
        [SerializeField] BattleMapRouteSelectContent routeSelectPrefab;
        [SerializeField] Button routeDetailButton;
        [SerializeField] BattleMapRouteDetailContent routeDetailPrefab;
        /// <summary>
        /// Fixed pool of event icons; a route with more matching events than this shows only the
        /// first ones.
        /// </summary>
        [SerializeField] BattleMapEventIcon[] mapEventIcons;
        [SerializeField] GameObject disableObject = default;
        [SerializeField] GridLayoutGroup unitIconParent = default;
        [SerializeField] Text squadNullText = default;
        [SerializeField] Text notInRouteText = default;

        private const string defaultSquadNullText = "編成されていません";
        private const string defaultNotInRouteText = "配置されていません";
        private const string forVsNumbersText = "制限がかかっています";

        public async Task InitAsync(BattleMapModel map, string unitGroupName, BattleMapUnitGroup ug)
        {
            // Puts each character on its own line so the name reads vertically, e.g. a
            // three-character label becomes three lines. The name must not be empty, because
            // Aggregate without a seed throws on an empty sequence.
            nameText.text = unitGroupName.Select(c => $"{c}").Aggregate((line, c) => $"{line}\n{c}");
            if (ug == null)
            {
                // For an empty slot, a vs-numbers quest replaces both the unassigned text and the
                // unplaced text with the restriction text.
                var isVsNumbers = QuestService.Instance.Context.IsVsNumbers;

                squadNullText.text = isVsNumbers ? forVsNumbersText : defaultSquadNullText;
                notInRouteText.text = isVsNumbers ? forVsNumbersText : defaultNotInRouteText;

                disableObject.SetActive(true);
                // Returning here leaves the buttons and the route subscription unwired for an
                // empty slot.
                return;
            }
            powerText.text = $"{ug.Power}";
            // Guest groups show the guest squad's activity adjustment; other groups show their own
            // activity value.
            activityText.text = ug.IsGuest ? $"{ug.squad.Entity.GuestSquad.GetActivityAdjust()}" : $"{ug.Activity}";
            foreach (var u in ug.Units)
            {
                // Index.Value must be set, because it picks the parent transform for the icon.
                var icon = UnitIcon.GetInstance(u.Unit, unitParents[u.Index.Value], showInformationButton: true);
                icon.gameObject.SetActive(true);
                // Icons take the grid cell width so they fit the layout.
                icon.UnitIconWidth = this.unitIconParent.cellSize.x;
                icon.SetUnitAbilityFadeMode(UnitAbilityIconFadeMode.DoNotFade);
                icon.ShowGoodAt();
            }
            if (ug.squad.Entity.Guardian != null)
            {
                // A guardian icon is created only when the squad has a guardian, and it is then
                // given a fixed size of 116 by 114.
                var guardian = GuardianIcon.GetInstance(ug.squad.Entity.Guardian.Guardian, guardianParent, GuardianIcon.UsingSituation.Quest);
                (guardian.transform as RectTransform).sizeDelta = new Vector2(116f, 114f);
                guardian.gameObject.SetActive(true);
            }
            detailButton.OnClick(async (_) =>
            {
                try
                {
                    // ゲストの場合はゲスト用に
                    if (ug.IsGuest)
                    {
                        await SquadDetailDialog.ShowDialog(ug.squad.Entity.GuestSquad, this);
                    }
                    else
                    {
                        // Non-guest squads pass this group's index together with every group's
                        // squad entity, so the dialog receives the full set of squads and knows
                        // which one to show.
                        await SquadDetailDialog.ShowDialog(new SquadDetailDialog.DialogArgs(ug.Index, map.UnitGroups.Select(x => x.squad.Entity).ToList()), this);
                    }
                    // The leader voice plays only after the dialog call completes, and it does not
                    // play if the call throws.
                    VoiceSetting.CreateInstance(ug.Leader.UnitId.ToString(), VoiceType.Leader).PlayVoice();
                }
                catch (Exception e)
                {
                    GeLogger.Error(e);
                    throw;
                }
            });

            routeButton.OnClick(_ =>
            {
                map.Model.View.ShowMessageDialog("ルート選択", routeSelectPrefab.gameObject, () => { }, (obj, close) =>
                {
                    var routeSelect = obj.GetComponent<BattleMapRouteSelectContent>();
                    // The selection content receives the close callback so that it can close the
                    // dialog itself.
                    routeSelect.Init(map, ug, close);
                });
            });

            routeDetailButton.OnClick(_ =>
            {
                map.Model.View.ShowMessageDialog("ルート情報", routeDetailPrefab.gameObject, () => { }, (p, close) =>
                {
                    p.GetComponent<BattleMapRouteDetailContent>().Initialize(map, ug);
                });
            });
            var image = routeButton.GetComponent<Image>();
            // Each route index is looked up in map.Routes to set the label and to choose the main
            // or non-main button sprite. The event icons are refreshed afterwards.
            ug.OnRouteIndex.Subscribe(i =>
            {
                var route = map.Routes[i];
                this.routeText.text = route.RouteName;
                image.sprite = map.UiResource.GetButton(route.IsMain);
                this.UpdateEventIcons(map, ug);

            }).AddTo(this.gameObject);
        }

        /// <summary>
        /// Shows the current route's route-type events in route order, one per icon slot, and hides
        /// the unused slots. For example, with four icons and two matching events, icons 0 and 1
        /// are set and shown while 2 and 3 are hidden.
        /// </summary>
        private void UpdateEventIcons(BattleMapModel map, BattleMapUnitGroup ug)
        {
            int iconIndex = 0;
            var route = map.Routes[ug.RouteIndex];
            foreach (var e in route.Events.Where(ev => BattleMapEventIcon.IsRouteEvent(ev.EventType)).Take(mapEventIcons.Length))
            {
                var eventSprite = map.EventResource.GetEventSprite(e);
                var eventIcon = mapEventIcons[iconIndex++];
                eventIcon.SetIcon(eventSprite.icon);
                // The valuation depends on the squad and on the route's battle attribute, so the
                // same event can be rated differently for different squads.
                eventIcon.SetValuation(e, ug.squad, route.BattleAttribute);
                eventIcon.gameObject.SetActive(true);
            }
            for (int i = iconIndex; i < mapEventIcons.Length; ++i)
            {
                mapEventIcons[i].gameObject.SetActive(false);
            }
        }

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Nothing is prepared at deploy time; all setup happens in InitAsync.
            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }
    }
}
