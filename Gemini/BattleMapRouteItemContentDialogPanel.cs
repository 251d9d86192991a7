/*
 * A dialog panel that lists what a battle map route can yield: treasure-box items, the four
 * material categories, and the enemy squads with their drops. The caller gives Show a list of
 * routes and a starting index, and the prev/next buttons step through that list with wraparound.
 * Each step calls UpdateRoute, which destroys the icons built for the previous route and builds
 * new ones. The four material rows are created once in OnPanelDeploy and only refilled afterwards,
 * so OnPanelDeploy must run before Show. Three toggles pick which of the three panels is visible.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using StageInfo = Gemini.StageInfoDialogPanel.Route;

namespace Gemini {
    public class BattleMapRouteItemContentDialogPanel : DialogPanelBase<BattleMapRouteItemContentDialog, BattleMapRouteItemContentDialog.ShowParameter> {
        [SerializeField]
        ScrollRect treasureBoxScroll;
        [SerializeField]
        Transform _materialItemsRoot;
        /// <summary>
        /// One of four material rows created in OnPanelDeploy. Each row gets the icon from the
        /// matching sprite field below it.
        /// </summary>
        BattleMapRouteItemComponent takeComponent;
        [SerializeField]
        Sprite _takeSprite;
        BattleMapRouteItemComponent mineComponent;
        [SerializeField]
        Sprite _mineSprite;
        BattleMapRouteItemComponent fruitComponent;
        [SerializeField]
        Sprite _fruitSprite;
        BattleMapRouteItemComponent extractComponent;
        [SerializeField]
        Sprite _extractSprite;

        /// <summary>
        /// Shared prefab for the four material rows and for one row per displayed enemy squad.
        /// </summary>
        [SerializeField]
        BattleMapRouteItemComponent componentPrefab;

        [SerializeField]
        Text routeNameText;
        [SerializeField]
        Button prevRouteButton;
        [SerializeField]
        Button nextRouteButton;
        [SerializeField]
        Toggle treasureBoxToggle;
        [SerializeField]
        Toggle treasureMaterialToggle;
        [SerializeField]
        Toggle monsterToggle;

        [SerializeField]
        GameObject treasureBoxPanel;
        [SerializeField]
        GameObject treasureMaterialPanel;
        [SerializeField]
        ScrollRect monsterPanel;

        /// <summary>
        /// Treasure icons made for the current route, kept so that the next UpdateRoute can destroy
        /// them.
        /// </summary>
        List<GameObject> treasureBoxComponents = new List<GameObject>();
        [SerializeField]
        Text _treasureBoxEmptyText;

        /// <summary>
        /// Enemy rows made for the current route, destroyed and rebuilt on every route change.
        /// </summary>
        List<GameObject> monsterComponents = new List<GameObject>();
        [SerializeField]
        Text _enemyEmptyText;

        [SerializeField]
        Button _closeButton;
        public override bool UseDialogFrame => true;

        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption) {
            // On screens wider than 16:9 the whole panel is rescaled.
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9)) {
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }

            Title = "入手可能アイテム";
            // Instantiate with a parent appends each row as the last child, so the rows appear in
            // the order take, mine, fruit, extract.
            takeComponent = Instantiate(componentPrefab, _materialItemsRoot);
            takeComponent.SetIcon(_takeSprite);
            mineComponent = Instantiate(componentPrefab, _materialItemsRoot);
            mineComponent.SetIcon(_mineSprite);
            fruitComponent = Instantiate(componentPrefab, _materialItemsRoot);
            fruitComponent.SetIcon(_fruitSprite);
            extractComponent = Instantiate(componentPrefab, _materialItemsRoot);
            extractComponent.SetIcon(_extractSprite);
            // Hides the owning dialog rather than just this panel.
            _closeButton.OnClick(_ => _parentDialog.Hide());
        }
        protected override void OnPanelUndeploy() {
        }

        /// <summary>
        /// The lambdas below capture the index parameter, so both buttons share and update the same
        /// position. With 3 routes, prev from 0 gives -1 and wraps to 2, and next from 2 gives 3
        /// and wraps to 0.
        /// </summary>
        public void Show(List<StageInfoDialogPanel.Route> routes, int index, bool isBattleMap) {
            UpdateRoute(routes[index], isBattleMap);
            prevRouteButton.OnClick(_ => {
                index = --index >= 0 ? index : routes.Count - 1;
                UpdateRoute(routes[index], isBattleMap);
            });
            nextRouteButton.OnClick(_ => {
                index = ++index < routes.Count ? index : 0;
                UpdateRoute(routes[index], isBattleMap);
            });
            // Where(b => b) ignores the event fired when a toggle turns off. Only turning a toggle
            // on refreshes the panels and plays the button sound.
            treasureBoxToggle.OnValueChangedAsObservable()
                .Where(b => b)
                .Subscribe(_ => UpdateToggle());
            treasureMaterialToggle.OnValueChangedAsObservable()
                .Where(b => b)
                .Subscribe(_ => UpdateToggle());
            monsterToggle.OnValueChangedAsObservable()
                .Where(b => b)
                .Subscribe(_ => UpdateToggle());
        }

        /// <summary>
        /// Each panel's visibility follows its own toggle's isOn state.
        /// </summary>
        void UpdateToggle() {
            AudioManager.Instance.PlaySe(SystemSE.Button);
            treasureBoxPanel.SetActive(treasureBoxToggle.isOn);
            treasureMaterialPanel.SetActive(treasureMaterialToggle.isOn);
            monsterPanel.gameObject.SetActive(monsterToggle.isOn);
        }

        void UpdateRoute(StageInfo route, bool isBattleMap) {
            routeNameText.text = route.RouteName;
            foreach (var cb in treasureBoxComponents) {
                Destroy(cb);
            }
            treasureBoxComponents.Clear();

            // Duplicates are removed with StageInfo.ItemIdComparer, so an item that appears
            // several times in route.Items gets one icon per category.
            var comparer = new StageInfo.ItemIdComparer();
            // The query is lazy. Any() and the foreach below each evaluate it separately.
            var boxItems = route.Items
                .Where(item => item.Entity.StageDropItemType == StageDropItemType.treasure)
                .Distinct(comparer);
            if (boxItems.Any()) {
                _treasureBoxEmptyText.gameObject.SetActive(false);
                treasureBoxScroll.content.gameObject.SetActive(true);
                foreach (var item in boxItems) {
                    var icon = CommonComponentPrefabCache.Instance.MakeItemIcon(
                        treasureBoxScroll.content, item.Entity.Item,
                        false, true, null, true);
                    // On the battle map, clicking an icon does nothing. Elsewhere, each click
                    // deploys an item place detail dialog for the item.
                    icon.OnClick = async (_) => {
                        if (isBattleMap) {
                            return;
                        }
                        var dialog = await DialogPrefabCache.Instance.DeployItemPlaceDetailDialog(this);
                        var param = new ItemPlaceDetailDialog.ShowParameter { Item = item.Entity.Item };
                        dialog.Show(param);
                    };
                    icon.SetLimitedDate(item.Entity.Item.StartAt, item.Entity.Item.EndAt);
                    treasureBoxComponents.Add(icon.gameObject);
                }
            } else {
                _treasureBoxEmptyText.gameObject.SetActive(true);
                treasureBoxScroll.content.gameObject.SetActive(false);
            }
            // The material rows are reused, so each route change passes new filtered lists instead
            // of creating new rows.
            takeComponent.SetItemIcons(
                route.Items.Where(item => item.Entity.StageDropItemType == StageDropItemType.acquisition).Distinct(comparer).ToList(), isBattleMap);
            mineComponent.SetItemIcons(
                route.Items.Where(item => item.Entity.StageDropItemType == StageDropItemType.mining).Distinct(comparer).ToList(), isBattleMap);
            fruitComponent.SetItemIcons(
                route.Items.Where(item => item.Entity.StageDropItemType == StageDropItemType.harvest).Distinct(comparer).ToList(), isBattleMap);
            extractComponent.SetItemIcons(
                route.Items.Where(item => item.Entity.StageDropItemType == StageDropItemType.extraction).Distinct(comparer).ToList(), isBattleMap);

            foreach (var cb in monsterComponents) {
                Destroy(cb);
            }
            monsterComponents.Clear();
            if (route.EnemySquads.Any()) {
                _enemyEmptyText.gameObject.SetActive(false);
                monsterPanel.content.gameObject.SetActive(true);

                foreach (var enemySquad in route.EnemySquads) {
                    // Squads with no trigger mission are always shown. Squads with one are shown
                    // only after that mission reaches Clear.
                    if (enemySquad.Data.TriggerMissionId.HasValue) {
                        var enemyMission = MissionService.Instance.FindMission(enemySquad.Data.TriggerMissionId.Value);
                        if (enemyMission.State != MissionState.Clear) {
                            // 撃破目標ミッションが未クリアならマーカーは非表示
                            continue;
                        }
                    }

                    var cb = Instantiate(componentPrefab, monsterPanel.content);
                    cb.SetEnemyIcon(enemySquad.Icon, enemySquad.Data.EnemySquadType, enemySquad.Data.EnemyType);
                    cb.SetItemIcons(enemySquad.Items, isBattleMap);
                    monsterComponents.Add(cb.gameObject);
                }
            } else {
                _enemyEmptyText.gameObject.SetActive(true);
                monsterPanel.content.gameObject.SetActive(false);
            }
        }
    }
}
