/*
 * Fills a stage information dialog for one quest stage. Show writes the name, stamina, recommended
 * power, attribute icon and up to three stage missions. It then looks up the stage's battle map
 * and, if the map and its routes exist, builds the map sub view and one list item per route. Route
 * gathers, for one route, the enemy squads with their drops, the treasure spot drops and the
 * listed event spots, loading every icon asynchronously. The parent dialog supplies StageDrops,
 * which both drop matchers filter.
 */
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.Define;
using Gemini;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Threading.Tasks;
using System.Collections;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Entity.ViewModel.Mission;
using GeServerAgent.Utility;
using ServerProvider = GeServerAgent.ServerProvider;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using GeServerAgent.Model.Entity.ViewModel.Enemy;
using UniRx;

namespace Gemini
{
    /// <summary>バトルステージ情報</summary>
    public class StageInfoDialogPanel : DialogPanelBase<StageInfoDialog, StageInfoDialog.DialogParameter>
    {
        /// <summary>経由地点のImage</summary>
        [SerializeField] BattleMapEventResource eventResource = default;

        /// <summary>閉じるボタン</summary>
        [SerializeField] Button closeButton = default;
        /// <summary>ルートリスト</summary>
        [SerializeField] BattleMapRouteListItem routeListItem = default;
        /// <summary>ルートリストを格納するVerticalLayoutGroup</summary>
        [SerializeField] VerticalLayoutGroup content = default;
        /// <summary>シャドウ</summary>
        [SerializeField] Image shadow = default;
        /// <summary>Battle map view</summary>
        [SerializeField] StageInfoBattleMapSubView subView = default;
        /// <summary>ルートリストを格納しているオブジェクトのTransform情報</summary>
        [SerializeField] Transform routeListItemRoot = default;
        /// <summary>ルートリストを格納しているオブジェクトのRectTransform情報</summary>
        [SerializeField] RectTransform routeListItemRect = default;
        /// <summary>バトルステージ名表示</summary>
        [SerializeField] private Text stageNameText = default;
        /// <summary>「必要スタミナ」表示</summary>
        [SerializeField] private Text staminaText = default;
        /// <summary>「必要戦力」表示</summary>
        [SerializeField] private Text totalPowerText = default;
        /// <summary>属性アイコン</summary>
        [SerializeField] private Image battleAttributeImage = default;
        /// <summary>ステージミッションテキスト</summary>
        [SerializeField] private Text[] stageMissionTexts = default;
        /// <summary>ステージミッションスター画像</summary>
        [SerializeField] private Image[] stageMissionStars = default;
        /// <summary>ミッションボーナス報酬表示用アイコン</summary>
        [SerializeField] RewardIcon missionRewardIcon = default;
        /// <summary>ミッションリストを表示するスクロールビュー</summary>
        [SerializeField] private ScrollRect missionScroll = default;
        /// <summary>ミッションパネルプレハブ</summary>
        [SerializeField] MissionMiniPanel missionPanelPrefab = default;

        /// <summary>ルートリストの高さに加える余白</summary>
        private readonly int buffer = 40;

        /// <summary>「閉じる」ボタンを押したときのアクション</summary>
        public System.Action OnClose { get; set; }

        /// <summary>ダイアログフレームを使用する</summary>
        public override bool UseDialogFrame { get { return true; } }

        /// <summary>親ダイアログのStageDropsを参照する</summary>
        List<StageDropItemEntity> stageDrops => _parentDialog.StageDrops;

        /// <summary>
        /// The attribute icon is hidden here and is turned back on only by SetBasicInfo. OnClose
        /// may be null and is invoked before the parent dialog hides.
        /// </summary>
        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            //Title変数に情報を代入
            Title = "ステージ情報";
            //ボタンにメソッドを紐づけ
            closeButton.OnClick(_ =>
            {
                OnClose?.Invoke();
                _parentDialog.Hide();
            }, 0.5f);
            battleAttributeImage.gameObject.SetActive(false);

            return Task.CompletedTask;
        }

        /// <summary>ステージ情報の表示</summary>
        public async Task Show(QuestStageEntity stage)
        {
            // The flag is set before any work. Both early returns below and the finally block
            // clear it again; an exception thrown before the try would leave it set.
            SceneModel.View.NonAnimationBlock = true;

            //ステージ名とスタミナを表示
            SetBasicInfo(stage);

            //ステージミッションを表示
            SetStageMissionInfo(stage);

            //バトルマップ情報を取得
            var entity = BattleMapService.Instance.FindBattleMap(stage.BattleMapId);

            // A missing map or route list logs an error and returns. Basic and mission info stay
            // filled in, but no map or route items are built.
            if (entity == null)
            {
                GeLogger.Error($"entity for BattleMapId:{stage.BattleMapId} is null");
                SceneModel.View.NonAnimationBlock = false;
                return;
            }
            else if (entity.Routes == null)
            {
                GeLogger.Error($"entity for BattleMapId:{stage.BattleMapId} {nameof(entity.Routes)} is null");
                SceneModel.View.NonAnimationBlock = false;
                return;
            }

            // The content layout group stays disabled while the map and route items are built. The
            // finally block re-enables it even if one of the loads throws.
            content.enabled = false;
            try
            {
                await MakeBattleMap(stage);
                await MakeItemRootList(entity, stage);
                // The shadow appears only after both the map and the route list finished without
                // throwing.
                shadow.gameObject.SetActive(true);
            }
            finally
            {
                content.enabled = true;
                SceneModel.View.NonAnimationBlock = false;
            }
        }

        /// <summary>ステージの基本情報を表示</summary>
        private void SetBasicInfo(QuestStageEntity stage)
        {
            //ステージ名を表示
            stageNameText.text = stage.StageName;

            //必要スタミナ数表示
            staminaText.text = ServerProvider.Model.Quest.GetCurenntRequiredStamina(stage).ToString();

            //戦力表示
            totalPowerText.text = stage.RecommendedTotalPower.ToString();

            //属性アイコン表示
            var icon = stage.RecommendedAttribute.GetIcon();
            // If the attribute has no icon, the previous sprite stays, but the image is still made
            // visible.
            if (null != icon)
            {
                battleAttributeImage.sprite = icon;
            }
            battleAttributeImage.gameObject.SetActive(true);
        }

        /// <summary>ステージミッションの情報を作成</summary>
        private void SetStageMissionInfo(QuestStageEntity stage)
        {
            //ステージミッションの表示
            for (var i = 0; i < 3; i++)
            {
                // Exactly three slots are always written, so stageMissionTexts and
                // stageMissionStars need at least three entries each. With two missions, slot 2
                // gets empty text and a hidden star; missions past the third are not shown.
                if (i < stage.StageMissionStatuses.Count)
                {
                    var stageMission = stage.StageMissionStatuses[i];

                    //ステージミッションテキスト
                    stageMissionTexts[i].text = stageMission.Name;
                    //ステージミッションスター
                    stageMissionStars[i].gameObject.SetActive(stageMission.IsCleared);
                }
                else
                {
                    stageMissionTexts[i].text = string.Empty;
                    stageMissionStars[i].gameObject.SetActive(false);
                }
            }

            //ミッションボーナス報酬表示
            missionRewardIcon.Load(ItemService.Instance.GetReward(stage.MissionCompletedRewardId));

            //ミッションリスト
            var missions = MissionService.Instance.FindMissionsForStage(stage.QuestType, stage.StageId);
            // Each mission returned for the stage's quest type and ID gets its own panel,
            // instantiated under the scroll view's content.
            foreach (var mission in missions)
            {
                var panel = Instantiate(missionPanelPrefab, missionScroll.content);
                panel.Initialize(mission);
            }
        }

        /// <summary>バトルマップエリアの作成</summary>
        private async Task MakeBattleMap(QuestStageEntity stage)
        {
            // Waits for the map data, marks the graph Cleared or Current from the stage's clear
            // flag, and gives it to the sub view together with the scene's BattleMapModel.
            var battleMapData = await ServerProvider.Model.BattleMap.LoadBattleMapData(stage.BattleMapId);
            var state = stage.IsCleared
                ? BattleMapGraph.BattleMapState.Cleared
                : BattleMapGraph.BattleMapState.Current;
            var graph = new BattleMapGraph(null, battleMapData, stage, state);
            var parentModel = SceneModel.FindModel<BattleMapModel>();
            subView.InitializeOnMain(parentModel, graph);
        }

        /// <summary>ルートリスト表示用Prefabに情報を代入し、生成</summary>
        private async Task MakeItemRootList(BattleMapEntity entity, QuestStageEntity stage)
        {
            // Routes are loaded one after another, each awaited before the next, so the list keeps
            // the order of RoutesForStageInfo.
            var routes = new List<Route>();

            // ドロップ条件に指定される可能性のある敵情報をロードしておく
            await entity.SyncMapSpotInfo(stage.QuestType, stage.StageId);

            //ドロップ情報設定
            foreach (var route in entity.RoutesForStageInfo)
            {
                var r = new Route();
                await r.LoadAsync(stage.QuestType, stage.StageId, stageDrops, route, eventResource);
                routes.Add(r);
            }

            // The list area grows to fit every route item but never shrinks. Example: item height
            // 200, spacing 10 and three routes give 210*3+40 = 670. A current height of 800 stays
            // 800, while 500 becomes 670.
            var height = routeListItemRect.sizeDelta.y;
            var routesHeight = routeListItem.GetComponent<RectTransform>().sizeDelta.y + routeListItemRoot.gameObject.GetComponent<VerticalLayoutGroup>().spacing;
            var calculationHeight = routesHeight * routes.Count() + buffer;
            routeListItemRect.SetHeightDelta(height < calculationHeight ? calculationHeight : height);

            for (var i = 0; i < routes.Count; i++)
            {
                // Every item gets the whole route list plus its own index, along with whether the
                // current scene is the battle map.
                var item = Instantiate(routeListItem, routeListItemRoot);
                var inBattleMap = SceneModel.Loader.CurrentScene == SceneFlag.BattleMap;
                item.Initialize(SceneModel, routes, i, inBattleMap);
            }
        }

        protected override void OnPanelUndeploy()
        {
            // On undeploy, the battle map sub view is restored through RestoreParameters.
            subView.RestoreParameters();
        }

        /// <summary>ダイアログを閉じる</summary>
        public void StageInfoDialogHide() => _parentDialog.Hide();
        
        /// <summary>
        /// Display data for one battle map route: its name and number, enemy squads with their
        /// drops, treasure items and event spots. LoadAsync fills it, and each route list item
        /// receives the full list of these.
        /// </summary>
        public class Route
        {
            /// <summary>ルート名</summary>
            public string RouteName { get; private set; }
            /// <summary>ルート番号</summary>
            public int RouteNumber { get; private set; }
            /// <summary>アイテムとレアリティのリスト</summary>
            public List<Item> Items { get; } = new List<Item>();
            /// <summary>編成リスト</summary>
            public List<EnemySquad> EnemySquads { get; } = new List<EnemySquad>();
            /// <summary>イベントリスト</summary>
            public List<Event> Events { get; } = new List<Event>();

            /// <summary>振り分け</summary>
            public async Task LoadAsync(
                QuestType questType,
                long stageId,
                List<StageDropItemEntity> stageDrops,
                BattleMapEntity.Route route,
                BattleMapEventResource eventResource)
            {
                RouteName = route.Name;
                RouteNumber = route.Number;

                // Enemy spots are mapped to spot data lazily, one by one as the loop below reads
                // them. Null data and spots with no enemies are skipped with a warning. A squad ID
                // already in EnemySquads is skipped too, so two spots with the same squad give one
                // entry.
                var enemySpotDatas = route.Spots
                    .Where(x => x.EventType == BattleMapEventType.Enemy)
                    .Select(enemySpot =>
                    {
                        return CommonQuestService.Instance.GetEnemySpotData(enemySpot.SpotKey, questType, stageId);
                    });
                foreach (var spotData in enemySpotDatas)
                {
                    if (spotData == null || !spotData.Enemies.Any())
                    {
                        GeLogger.Warning("spotData is null or no enemies");
                        continue;
                    }

                    if (EnemySquads.Any(s => s.Data.EnemySquadId == spotData.EnemySquadId))
                    {
                        GeLogger.Warning("EnemySquadId is not expected");
                        continue;
                    }

                    var enemySquad = await EnemySquad.MakeAsync(spotData);

                    // A squad's drops are the SubjugatedEnemy rows carrying its squad ID, grouped
                    // by item type and ID with only the first row kept. Example: two rows for the
                    // same type and ID 5 give a single Item.
                    var dropItems = stageDrops
                        .Where(drop => IsDropped(spotData, drop))
                        .GroupBy(d => new
                        {
                            ItemType = d.Item.ItemType,
                            ItemId = d.Item.Id
                        })
                        .Select(a => a.First());
                    foreach (var dropItem in dropItems)
                    {
                        if (dropItem == null)
                        {
                            GeLogger.Error($"Stage enemy drop items has null element! Stage id [{stageId}]. In route [{route.Name}]. Enemy squad id {spotData.EnemySquadId}");
                            continue;
                        }
                        var item = await Item.MakeAsync(dropItem);

                        if (item == null)
                        {
                            GeLogger.Warning($"item is null (StageDropItemType:{dropItem.StageDropItemType} ItemName:{(dropItem.Item?.Name ?? string.Empty)})");
                            continue;
                        }
                        // AddItem skips an item whose entity is already in the squad's list,
                        // compared by reference.
                        enemySquad.AddItem(item);
                    }

                    EnemySquads.Add(enemySquad);
                }

                // Each treasure spot that has data contributes every stage drop whose rarity and
                // box letter match it. Two spots can yield the same drop entity; Items keeps it
                // once, compared by reference.
                var dropTreasureItems = route.Spots
                             .Where(x => x.EventType == BattleMapEventType.Item)
                             .Select(itemSpot =>
                             {
                                 return CommonQuestService.Instance.GetTreasureSpotData(itemSpot.SpotKey, questType, stageId);
                             })
                             .Where(itemSpotData => itemSpotData != null)
                             .SelectMany(itemSpotData =>
                             {
                                 return stageDrops
                                     .Where(drop => IsDropped(itemSpotData, drop));
                             });
                foreach (var dropItem in dropTreasureItems)
                {
                    if (dropItem == null)
                    {
                        GeLogger.Error($"Stage treasureItems has null element! Stage id [{stageId}]. In route [{route.Name}]");
                        continue;
                    }
                    else if (Items.All(i => i.Entity != dropItem))
                    {
                        var item = await Item.MakeAsync(dropItem);
                        if (item != null)
                        {
                            Items.Add(item);
                        }
                    }
                }

                // Video, Event and Speak spots become Event entries. Event.MakeAsync returns null
                // for missing spot data, and those spots are left out.
                foreach (var spot in route.Spots.Where(x => IsListed(x.EventType)))
                {
                    var eventRoute = await Event.MakeAsync(CommonQuestService.Instance.GetEventSpotData(spot.SpotKey, questType, stageId), eventResource);

                    if (eventRoute != null)
                    {
                        Events.Add(eventRoute);
                    }
                }
            }

            private bool IsListed(BattleMapEventType eventType)
            {
                return eventType == BattleMapEventType.Video
                    || eventType == BattleMapEventType.Event
                    || eventType == BattleMapEventType.Speak;
            }

            /// <summary>
            /// A treasure drop matches only if it has a rarity equal to the spot's and its box
            /// letter A–E equals the spot's treasure letter. Drops with no rarity or any other drop
            /// type never match. Example: BoxB with rarity 3 matches a TreasureB spot of rarity 3,
            /// but not TreasureB of rarity 2 or TreasureC of rarity 3.
            /// </summary>
            private bool IsDropped(CommonQuestService.TreasureSpotData spot, StageDropItemEntity dropItem)
            {
                if (!dropItem.Rarity.HasValue || dropItem.Rarity.Value != spot.Rarity)
                {
                    return false;
                }

                switch (dropItem.StageDropItemType)
                {
                    case StageDropItemType.BoxA: return spot.Treasure == BattleMapTreasureType.TreasureA;
                    case StageDropItemType.BoxB: return spot.Treasure == BattleMapTreasureType.TreasureB;
                    case StageDropItemType.BoxC: return spot.Treasure == BattleMapTreasureType.TreasureC;
                    case StageDropItemType.BoxD: return spot.Treasure == BattleMapTreasureType.TreasureD;
                    case StageDropItemType.BoxE: return spot.Treasure == BattleMapTreasureType.TreasureE;
                    default: return false;
                }
            }

            /// <summary>
            /// An enemy drop matches when its type is SubjugatedEnemy and its squad ID equals the
            /// spot's. Rarity is not checked here, unlike the treasure overload.
            /// </summary>
            private bool IsDropped(CommonQuestService.EnemySpotData spot, StageDropItemEntity dropItem)
            {
                return 
                    dropItem.StageDropItemType == StageDropItemType.SubjugatedEnemy
                    && dropItem.EnemySquadId == spot.EnemySquadId;
            }

            /// <summary>編成格納クラス</summary>
            public class EnemySquad
            {
                /// <summary>敵マスの情報</summary>
                public CommonQuestService.EnemySpotData Data { get; private set; }

                /// <summary>アイコン</summary>
                public Sprite Icon { get; private set; }

                /// <summary>ドロップリスト</summary>
                public List<Item> Items { get; private set; } = new List<Item>();

                /// <summary>・Enemyの情報を受け取る</summary>
                public EnemySquad(CommonQuestService.EnemySpotData data)
                {
                    Data = data;
                }

                /// <summary>・エネミーリーダーのアイコンを読み込む</summary>
                private async Task<EnemySquad> LoadAsync()
                {
                    Icon = await ImageUtility.LoadEnemyFaceAsync(Data.Leader);
                    return this;
                }

                /// <summary>敵編成をロードして作る</summary>
                public static async Task<EnemySquad> MakeAsync(
                    CommonQuestService.EnemySpotData data)
                {
                    // Null data gives null. Otherwise the squad is returned only after the
                    // leader's face icon has loaded, since LoadAsync is private and runs only
                    // through here.
                    return data != null
                            ? await new EnemySquad(data).LoadAsync()
                            : null;
                }

                /// <summary>敵編成にアイテムを追加する</summary>
                public void AddItem(Item item)
                {
                    // Comparison is by entity reference, so two separate rows with the same
                    // content would both stay.
                    if (Items.All(i => i.Entity != item.Entity))
                    {
                        Items.Add(item);
                    }
                }
            }

            /// <summary>ドロップアイテム格納クラス</summary>
            public class Item
            {
                public Sprite Icon { get; private set; }
                public StageDropItemEntity Entity { get; private set; }

                /// <summary>
                /// Items are created only through MakeAsync, which loads the icon before handing
                /// the instance out.
                /// </summary>
                private Item(StageDropItemEntity entity)
                {
                    Entity = entity;
                }

                public async Task<Item> LoadAsync()
                {
                    if (Entity != null && Entity.Item != null)
                    {
                        // When the entity has no Item, Icon stays null but the Item is still
                        // returned, and callers add it.
                        Icon = await ItemUtil.LoadItemImageAsync(Entity.Item.ItemType, Entity.Item.ResourceId);
                    }
                    return this;
                }

                public static async Task<Item> MakeAsync(
                    StageDropItemEntity entity)
                {
                    return entity != null
                            ? await new Item(entity).LoadAsync()
                            : null;
                }

                /// <summary>同じアイテムかどうか確認するためのメソッド</summary>
                public bool IsSameItem(Item item)
                {
                    // Matches on item ID and item type, unlike AddItem and Route.Items, which
                    // compare entity references.
                    return (this.Entity.Item.Id == item.Entity.Item.Id &&
                            this.Entity.Item.ItemType == item.Entity.Item.ItemType) ? true : false;
                }
            }

            /// <summary>IDを参照して同じアイテムかどうか確認するクラス</summary>            
            public class ItemIdComparer : IEqualityComparer<Item>
            {
                /// <summary>
                /// Uses the same key as IsSameItem, type plus ID, so Items from different drop rows
                /// for one item count as equal.
                /// </summary>
                public bool Equals(Item x, Item y)
                {
                    return (x.Entity.Item.ItemType == y.Entity.Item.ItemType && x.Entity.Item.Id == y.Entity.Item.Id);
                }

                public int GetHashCode(Item x)
                {
                    // The hash XORs the type and ID hashes, so items that Equals treats as equal
                    // always hash alike.
                    return (x.Entity.Item.ItemType.GetHashCode() ^ x.Entity.Item.Id.GetHashCode());
                }
            }

            /// <summary>イベント格納クラス</summary>
            public class Event
            {
                public Sprite Icon { get; private set; }
                public CommonQuestService.EventSpotData Data { get; private set; }

                private Event(CommonQuestService.EventSpotData data)
                {
                    Data = data;
                }

                private async Task<Event> LoadAsync(BattleMapEventResource resource)
                {
                    Icon = await resource.LoadEventIconAsync(Data);
                    return this;
                }

                public static async Task<Event> MakeAsync(
                    CommonQuestService.EventSpotData data,
                    BattleMapEventResource resource)
                {
                    // Null event data gives null instead of an Event. Otherwise the icon is loaded
                    // from the shared event resource before the Event is returned.
                    return data != null
                            ? await new Event(data).LoadAsync(resource)
                            : null;
                }
            }
        }
    }
}
