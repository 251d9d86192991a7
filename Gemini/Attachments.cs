/*
 * Unity UI components for a battle map and its stage info screens: HP balloons, log lines,
 * level-up figures, reward reveals, route comparison and selection, route event and item listings,
 * and a gem-for-stamina panel. Most classes only copy values from models into serialized widgets.
 * BattleMapRouteSelectContent writes the chosen route into BattleMapUnitGroup.RouteIndex, and
 * BattleMapRouteDetailContent reads that index to list the route's events. BattleMapRouteListItem
 * builds a summary row per route, and its buttons open BattleMapRouteEventContent or
 * BattleMapRouteItemContentDialog with the same route list and index, so those views start on the
 * same route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Gemini.UI.Anim;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.ViewModel.Item;
using UniRx;

namespace Gemini
{
    /// <summary>
    /// Per-unit overlay on the battle map holding a speech balloon, an HP slider and a separate
    /// waiting animation whose position and progress are driven from outside.
    /// </summary>
    public class BattleMapHpInfo : MonoBehaviour
    {
        [SerializeField]
        private Image balloon;
        [SerializeField]
        private Slider hpSlider;

        [SerializeField]
        private Sprite[] balloonSprites;
        [SerializeField]
        private Animator waitingAnim;

        public RectTransform Balloon => balloon.rectTransform;

        public void SetComponentActive(bool balloonActive, bool hpActive)
        {
            balloon.gameObject.SetActive(balloonActive);
            hpSlider.gameObject.SetActive(hpActive);
        }

        /// <summary>
        /// index must be a valid position in balloonSprites; an out-of-range value throws instead
        /// of being clamped.
        /// </summary>
        public void SetBalloon(int index)
        {
            balloon.sprite = balloonSprites[index];
        }

        /// <summary>
        /// hpRate is passed to the slider unchanged, so the caller must scale it to the slider's
        /// min/max range (0..1 for a default slider).
        /// </summary>
        public void SetHP(float hpRate)
        {
            hpSlider.value = hpRate;
        }

        /// <summary>
        /// Animator.Play with layer 0 and a normalized time seeks the BreakIcon state, so progress
        /// 0 shows its first frame and 0.5 its midpoint. Repeated calls scrub the animation by hand
        /// rather than letting it play through.
        /// </summary>
        public void SetWaitingProgress(float progress)
        {
            waitingAnim.Play("BreakIcon", 0, progress);
        }

        public void ShowWaitingProgress(bool show)
        {
            waitingAnim.gameObject.SetActive(show);
        }

        public void SetWaitingCirclePosition(Vector3 position)
        {
            waitingAnim.transform.position = position;
        }
    }
}



namespace Gemini
{
    /// <summary>
    /// One line of the battle log: an icon sprite next to a message.
    /// </summary>
    public class BattleMapLogPanel : MonoBehaviour
    {
        [SerializeField]
        private Image icon;

        [SerializeField]
        private Text text;

        /// <summary>
        /// The parameter icon shadows the field, hence the explicit this. on both assignments.
        /// </summary>
        public void SetMessage(Sprite icon, string message)
        {
            this.icon.sprite = icon;
            this.text.text = message;
        }
    }
}



namespace Gemini
{
    /// <summary>
    /// Fills the before/after level and stamina figures on a level-up display; values are shown as
    /// plain integers with no formatting.
    /// </summary>
    public class BattleMapLvUpContent : MonoBehaviour
    {
        [SerializeField]
        Text lvText;

        [SerializeField]
        Text nextLvText;

        [SerializeField]
        Text staminaText;

        [SerializeField]
        Text nextStaminaText;

        public void Initialize(int level , int nextLevel , int stamina , int nextStamina)
        {
            lvText.text = level.ToString();
            nextLvText.text = nextLevel.ToString();
            staminaText.text = stamina.ToString();
            nextStaminaText.text = nextStamina.ToString();
        }
    }
}


namespace Gemini
{
    /// <summary>
    /// Reveals clear and mission rewards. Each section starts hidden and is switched on only when
    /// its reward id is set.
    /// </summary>
    public class BattleMapRewardPanel : MonoBehaviour
    {
        public RectTransform clearReward;
        public RectTransform missionReward;
        public RewardIcon clearRewardIcon;
        public RewardIcon missionRewardIcon;
        public Image clearRewardGetIcon;
        public Image missionRewardGetIcon;


        /// <summary>
        /// The reward entity is looked up by id through ItemService and handed to the icon before
        /// the "got" mark animates in.
        /// </summary>
        public void SetClearReward(long rewardId)
        {
            clearReward.gameObject.SetActive(true);
            clearRewardIcon.Load(ItemService.Instance.GetReward(rewardId));
            PlayGetIconAnimation(clearRewardGetIcon);
        }


        public void SetMissionReward(long rewardId)
        {
            missionReward.gameObject.SetActive(true);
            missionRewardIcon.Load(ItemService.Instance.GetReward(rewardId));
            PlayGetIconAnimation(missionRewardGetIcon);
        }


        /// <summary>
        /// Starts two separate animations on the same image, a scale-in from half size and a
        /// fade-in, each waiting 1 second on the UI time node, so they run in parallel. AddTo(icon)
        /// ties each subscription to the image's GameObject, so destroying the icon cancels them.
        /// </summary>
        public void PlayGetIconAnimation(Image icon)
        {
            icon.Anim().Delay(1f, TimeNode.UI).ScaleIn(UnityEngine.Vector2.one * 0.5f, 1, CurveUtil.Easing.QuartEaseInOut)
                .Subscribe(_ => { }).AddTo(icon);

            icon.Anim().Delay(1f, TimeNode.UI).FadeIn(1f, CurveUtil.Easing.None)
                .Subscribe(_ => { }).AddTo(icon);
        }
    }
}



namespace Gemini
{
    /// <summary>
    /// Grid of up to 6 routes by 6 unit groups showing how each group's leader attribute matches
    /// each route's attribute.
    /// </summary>
    public class BattleMapRouteCompareContent : MonoBehaviour
    {
        [SerializeField]
        private Sprite goodSprite;
        [SerializeField]
        private Sprite normalSprite;
        [SerializeField]
        private Sprite badSprite;
        [SerializeField]
        private GameObject[] routes;
        [SerializeField]
        private Image[] compImages;



        /// <summary>
        /// routes needs at least 6 entries and compImages at least 36, laid out row by row: route
        /// r, group s uses compImages[s + 6 * r], so route 2, group 3 is image 15. A route row past
        /// map.Routes.Count is hidden, and route stays null, so all 6 of its cells are hidden too.
        /// Cells for groups past map.UnitGroups.Count are hidden even on active routes.
        /// </summary>
        public void Init(BattleMapModel map)
        {
            for (var r = 0; r < 6; r++)
            {
                BattleMapRoute route = null;

                if (r < map.Routes.Count)
                {
                    route = map.Routes[r];
                    routes[r].gameObject.SetActive(true);
                    routes[r].GetComponentInChildren<Text>().text = map.Routes[r].RouteName;
                    // The button sprite is chosen by whether the route is the main one.
                    routes[r].GetComponentInChildren<Image>().sprite = map.UiResource.GetButton(map.Routes[r].IsMain);
                }
                else
                {
                    routes[r].gameObject.SetActive(false);
                }

                for (var s = 0; s < 6; s++)
                {
                    if (route != null && s < map.UnitGroups.Count)
                    {
                        compImages[s + 6 * r].gameObject.SetActive(true);
                        compImages[s + 6 * r].sprite =
                            GetSprite(map.UnitGroups[s].Leader.BattleAttribute, route.BattleAttribute);
                    }
                    else
                    {
                        compImages[s + 6 * r].gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Maps the configured correlation between squad and route attributes to a sprite; Nom and
        /// any unlisted value both give the normal sprite.
        /// </summary>
        private Sprite GetSprite(BattleAttribute squad, BattleAttribute route)
        {
            switch (BattleConfig.GetAttributeCorrelationType(squad, route))
            {
                case BattleConfig.AttributeCorrelationType.Nom:
                    return normalSprite;
                case BattleConfig.AttributeCorrelationType.Gd:
                    return goodSprite;
                case BattleConfig.AttributeCorrelationType.Bd:
                    return badSprite;
                default:
                    return normalSprite;
            }
        }
    }
}



namespace Gemini
{
    /// <summary>
    /// Lists the route events for the route a unit group is assigned to, each with a valuation for
    /// that group's squad.
    /// </summary>
    public class BattleMapRouteDetailContent : MonoBehaviour
    {
        [SerializeField]
        private ScrollRect scroll;
        [SerializeField]
        private BattleMapEventIcon eventIconPrefab;

        public void Initialize(BattleMapModel map, BattleMapUnitGroup ug)
        {
            // ug.RouteIndex must index map.Routes; it is the value written by
            // BattleMapRouteSelectContent.
            var route = map.Routes[ug.RouteIndex];
            // Only events that BattleMapEventIcon.IsRouteEvent accepts for their type get an icon.
            foreach (var ev in route.Events.Where(ev => BattleMapEventIcon.IsRouteEvent(ev.EventType)))
            {
                var eventSprite = map.EventResource.GetEventSprite(ev);
                var eventIcon = Instantiate(eventIconPrefab, scroll.content);

                eventIcon.SetIcon(eventSprite.icon);
                // The valuation compares the event against the group's squad and the route's
                // attribute.
                eventIcon.SetValuation(ev, ug.squad, route.BattleAttribute);
            }
        }
    }
}


namespace Gemini
{
    /// <summary>
    /// Scrollable list of either enemy squads or events for one route, with buttons that cycle
    /// through all routes.
    /// </summary>
    public class BattleMapRouteEventContent : MonoBehaviour
    {
        public enum EventType
        {
            Enemy,
            Event,
        }

        [SerializeField]
        ScrollRect scroll;
        [SerializeField]
        private EnemySquadIcon _enemySquadIconPrefab;
        [SerializeField]
        private BattleMapEventIcon _eventIconPrefab;

        [SerializeField]
        Text routeNameText;

        [SerializeField]
        Button prevRouteButton;

        [SerializeField]
        Button nextRouteButton;

        /// <summary>
        /// Icons created by the last UpdateRoute call, kept so the next call can destroy them
        /// before rebuilding.
        /// </summary>
        List<GameObject> icons = new List<GameObject>();

        /// <summary>
        /// index is captured by both click handlers, so each press moves from the route currently
        /// shown. It wraps at both ends: with 3 routes, prev from 0 goes to 2 and next from 2 goes
        /// to 0.
        /// </summary>
        public void Show(List<StageInfoDialogPanel.Route> routes , int index , EventType eventType)
        {
            UpdateRoute(routes[index], eventType);
            prevRouteButton.OnClick(_ =>
            {
                index = (index - 1) >= 0 ? index - 1 : routes.Count - 1;
                UpdateRoute(routes[index], eventType);
            });
            nextRouteButton.OnClick(_ =>
            {
                index = (index + 1) < routes.Count ? index + 1 : 0;
                UpdateRoute(routes[index], eventType);
            });
        }

        public void UpdateRoute(StageInfoDialogPanel.Route route , EventType eventType)
        {
            // The old icons are destroyed first so that switching routes replaces the list instead
            // of appending to it.
            foreach(var i in icons)
            {
                Destroy(i);
            }
            icons.Clear();
            routeNameText.text = route.RouteName;
            if (eventType == EventType.Enemy)
            {
                foreach (var squad in route.EnemySquads)
                {
                    // A squad tied to a trigger mission is listed only while that mission is
                    // Accepted; squads without a trigger mission are always listed.
                    if (squad.Data.TriggerMissionId.HasValue)
                    {
                        if (MissionService.Instance.FindMission(squad.Data.TriggerMissionId.Value).State != GeServerAgent.Model.Entity.Define.MissionState.Accepted)
                        {
                            continue;
                        }
                    }
                    var icon = Instantiate(_enemySquadIconPrefab, scroll.content);
                    // The last argument is true whenever EnemyType is non-zero.
                    icon.SetIcon(squad.Icon, squad.Data.EnemySquadType, squad.Data.EnemyType != 0);
                    icons.Add(icon.gameObject);
                }
            }
            else
            {
                // In event mode every event of the route is shown, each without its balloon.
                foreach (var ev in route.Events)
                {
                    var icon = Instantiate(_eventIconPrefab, scroll.content);
                    icon.SetIcon(ev.Icon);
                    icon.HideBalloon();
                    icons.Add(icon.gameObject);
                }
            }
        }
    }
}


namespace Gemini
{
    /// <summary>
    /// Summary row for one route in the stage info list, showing up to three enemy, item and event
    /// icons, each section with a button that opens the full list.
    /// </summary>
    public class BattleMapRouteListItem : MonoBehaviour
    {
        [SerializeField]
        Text routeNameText;

        [SerializeField]
        BattleMapRouteItemContentDialog itemContentDialog;
        [SerializeField]
        BattleMapRouteEventContent eventContent;

        // 敵情報
        [SerializeField]
        Text _enemyTitleText;
        [SerializeField]
        Button _enemyButton;
        [SerializeField]
        Transform _enemyIconRoot;
        [SerializeField]
        EnemySquadIcon _enemySquadIconPrefab;
        [SerializeField]
        Text _noEnemyText;

        // 宝情報
        [SerializeField]
        Text _itemTitleText;
        [SerializeField]
        Button _itemButton;
        [SerializeField]
        Transform _itemIconRoot;
        [SerializeField]
        Text _noItemText;

        // イベント情報
        [SerializeField]
        Text _eventTitleText;
        [SerializeField]
        Button _eventButton;
        [SerializeField]
        Transform _eventIconRoot;
        [SerializeField]
        BattleMapEventIcon _eventIconPrefab;
        [SerializeField]
        Text _noEventText;

        /// <summary>
        /// routes and index are passed on unchanged to the dialogs opened by the buttons below, so
        /// those dialogs can page to other routes. isBattleMap is only forwarded to the item
        /// dialog.
        /// </summary>
        public void Initialize(SceneModel model, List<StageInfoDialogPanel.Route> routes, int index , bool isBattleMap)
        {
            var route = routes[index];
            routeNameText.text = route.RouteName;

            // Items are ordered by rarity, highest first, then by drop type, and Distinct with
            // ItemIdComparer removes items that compare equal under it. Because Distinct yields
            // the first of each group, the copy kept is the one that sorts earliest.
            var items = route.Items
                        .OrderByDescending(item => item.Entity.Rarity)
                        .ThenBy(item => item.Entity.StageDropItemType)
                        .Distinct(new StageInfoDialogPanel.Route.ItemIdComparer()).ToList();
            // When fewer than 3 route items remain, items carried by enemy squads are appended
            // after them without sorting or de-duplication, so a squad item can repeat one already
            // listed.
            if (items.Count < 3)
            {
                items.AddRange(route.EnemySquads.SelectMany(es => es.Items));
            }

            // One loop fills all three sections, so each shows at most 3 icons.
            for (var i = 0; i < 3; i++)
            {
                if (i < route.EnemySquads.Count)
                {
                    var squad = route.EnemySquads[i];
                    var hideSquad = false;
                    // A squad whose trigger mission is not Accepted still uses one of the 3 slots
                    // but gets no icon, so fewer than 3 enemy icons can appear even when more
                    // squads exist.
                    if (squad.Data.TriggerMissionId.HasValue)
                    {
                        if (MissionService.Instance.FindMission(squad.Data.TriggerMissionId.Value).State != GeServerAgent.Model.Entity.Define.MissionState.Accepted)
                        {
                            hideSquad = true;
                        }
                    }
                    if (!hideSquad)
                    {
                        var icon = Instantiate(_enemySquadIconPrefab, _enemyIconRoot);
                        icon.SetIcon(squad.Icon , squad.Data.EnemySquadType , squad.Data.EnemyType != 0);
                    }
                }

                if (i < items.Count)
                {
                    // Item icons are built through the shared prefab cache with the "new" mark
                    // off, the button enabled and limited dates shown.
                    CommonComponentPrefabCache.Instance.MakeItemIcon(_itemIconRoot, items[i].Entity.Item,
                        visibleNew: false, buttonEnabled: true, null, isSetLimitedDate: true);

                }

                if (i < route.Events.Count)
                {
                    var icon = Instantiate(_eventIconPrefab, _eventIconRoot);
                    icon.SetIcon(route.Events[i].Icon);
                    icon.HideBalloon();
                }
            }

            // 敵
            if (route.EnemySquads.Count > 0)
            {
                _enemyButton.interactable = true;
                _enemyTitleText.color = Color.white;
                _enemyIconRoot.gameObject.SetActive(true);
                _noEnemyText.gameObject.SetActive(false);
                _enemyButton.OnClick(_ =>
                {
                    // The message dialog is given the eventContent object, and its setup callback
                    // finds the BattleMapRouteEventContent on the created panel p and shows the
                    // enemy view for this route.
                    model.View.ShowMessageDialog("出現する敵" , eventContent.gameObject , () => { } , (p, close) => { p.GetComponent<BattleMapRouteEventContent>().Show(routes, index , BattleMapRouteEventContent.EventType.Enemy); });
                });
            }
            else
            {
                _enemyButton.interactable = false;
                // Multiplying Color.white by 0.7 scales alpha as well, giving (0.7, 0.7, 0.7,
                // 0.7), so a disabled title is both greyer and more transparent.
                _enemyTitleText.color = Color.white * 0.7f;
                _enemyIconRoot.gameObject.SetActive(false);
                _noEnemyText.gameObject.SetActive(true);
            }

            // The item section counts as non-empty if either the route or any enemy squad carries
            // items, matching the two sources merged into items above.
            var dupliItems = route.EnemySquads.Sum(es => es.Items.Count);
            if (0 < route.Items.Count || 0 < dupliItems)
            {
                _itemButton.interactable = true;
                _itemTitleText.color = Color.white;
                _itemIconRoot.gameObject.SetActive(true);
                _noItemText.gameObject.SetActive(false);
                _itemButton.OnClick(async _ =>
                {
                    // The dialog is deployed under the parent StageInfoDialogPanel and awaited
                    // before Show is called on it.
                    var dialog = await DialogComponentBase<BattleMapRouteItemContentDialog.ShowParameter>.DeployAsDialog(itemContentDialog, GetComponentInParent<StageInfoDialogPanel>());
                    dialog.Show(new BattleMapRouteItemContentDialog.ShowParameter
                    {
                        Routes = routes, Index = index, IsBattleMap = isBattleMap
                    });
                });
            }
            else
            {
                _itemButton.interactable = false;
                _itemTitleText.color = Color.white * 0.7f;
                _itemIconRoot.gameObject.SetActive(false);
                _noItemText.gameObject.SetActive(true);
            }

            // イベント
            if (route.Events.Count > 0)
            {
                _eventButton.interactable = true;
                _eventTitleText.color = Color.white;
                _eventIconRoot.gameObject.SetActive(true);
                _noEventText.gameObject.SetActive(false);
                _eventButton.OnClick(_ =>
                {
                    model.View.ShowMessageDialog("主なイベント", eventContent.gameObject, () => { }, (p, close) => { p.GetComponent<BattleMapRouteEventContent>().Show(routes, index, BattleMapRouteEventContent.EventType.Event); });
                });
            }
            else
            {
                _eventButton.interactable = false;
                _eventTitleText.color = Color.white * 0.7f;
                _eventIconRoot.gameObject.SetActive(false);
                _noEventText.gameObject.SetActive(true);
            }

        }
    }
}

namespace Gemini
{
    /// <summary>
    /// Pick-a-route popup: one button per route, up to the number of buttons, each assigning the
    /// route to a unit group and closing.
    /// </summary>
    public class BattleMapRouteSelectContent : MonoBehaviour
    {
        [SerializeField]
        private Button[] routeButtons;

        public void Init(BattleMapModel map, BattleMapUnitGroup unitGroup, Action close)
        {
            var r = 0;
            // Routes beyond routeButtons.Length get no button, and r keeps its final value so the
            // second loop hides only the unused buttons.
            for (; r < Mathf.Min(map.Routes.Count, routeButtons.Length); r++)
            {
                var route = map.Routes[r];
                var button = routeButtons[r];
                button.gameObject.SetActive(true);
                button.GetComponentInChildren<Image>().sprite = map.UiResource.GetButton(route.IsMain);
                button.GetComponentInChildren<Text>().text = route.RouteName;
                // A fresh local per iteration, so each handler stores its own route index rather
                // than the loop counter's last value.
                var index = r;
                button.OnClick(_ =>
                {
                    // The route is stored on the unit group before close runs, so anything
                    // reacting to the close sees the new RouteIndex.
                    unitGroup.RouteIndex = index;
                    close();
                });
            }
            for (; r < routeButtons.Length; r++)
            {
                routeButtons[r].gameObject.SetActive(false);
            }
        }
    }
}


namespace Gemini
{
    /// <summary>
    /// Offers a stamina recovery paid in gems, with the button enabled only while the player can
    /// afford it.
    /// </summary>
    public class BattleMapStaminaRecoverGemPanel : MonoBehaviour
    {
        [SerializeField]
        private ItemIcon itemIcon;

        [SerializeField]
        private Button useButton;

        [SerializeField]
        private RecoveryItemCountPanel recoveryItemCountPrefab;

        public void Initialize(SceneModel model, Action usedCallBack)
        {
            // The displayed item is fetched as a gem master item using the configured gem cost,
            // and the same item is passed to the recovery panel on click.
            var item = ItemService.Instance.GetMasterItem(ItemType.Gem, 0, GameConfig.Data.RequiredGemsToRecoverStamina);
            itemIcon.Initialize(item, false, false, null, true);
            itemIcon.ShowItemQuantity(true);

            // Sets the initial button state; the state is refreshed again on each click and after
            // each recovery.
            UpdateButtonInteractable();

            useButton.OnClickAsObservable()
                .Subscribe(async _ =>
                {
                    // The check is run again at click time because the gem balance and stamina may
                    // have changed since the button was last refreshed; on failure the button is
                    // disabled and nothing is played or shown.
                    if (!useCheck())
                    {
                        UpdateButtonInteractable();
                        return;
                    }

                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(SystemSE.Button);
                    // The callback passed here refreshes the button and then reports the use to
                    // the caller through usedCallBack.
                    await RecoveryItemCountPanel.ShowAsync(model, RecoveryItemType.Stamina, item, recoveryItemCountPrefab, () =>
                    {
                        UpdateButtonInteractable();
                        usedCallBack.Invoke();
                    });
                });
        }

        private void UpdateButtonInteractable()
        {
            useButton.interactable = useCheck();
        }

        /// <summary>
        /// Free and paid gems are summed, so either kind counts toward the configured gem cost.
        /// </summary>
        private bool useCheck()
        {
            var moneyEntity = MoneyService.Instance.GetMoneyEntity();
            var enoughGems = moneyEntity.FreeGems + moneyEntity.PaidGems >= GameConfig.Data.RequiredGemsToRecoverStamina;
            var homeStatusParameters = HomeService.Instance.GetCachedHomeStatusParameter();
            var staminaNotFull = 999 >= homeStatusParameters.Stamina + homeStatusParameters.StaminaMax;
            return enoughGems && staminaNotFull;
        }
    }
}
