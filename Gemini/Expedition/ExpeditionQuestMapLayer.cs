/*
 * Builds and pages through a horizontally sliding expedition quest map for one area. ViewLayerBind
 * registers Initialize as the model's OnShowQuestMap handler, wires the arrow buttons and drag
 * gestures to SwitchPage, and records the start positions of the quest root and the background.
 * Initialize loads the area title, icon sprites and background, creates one pager toggle per page,
 * then builds quest nodes and their edges in the MakeMap coroutine. Opening the same area again
 * only returns to the first page and refreshes the nodes. Every animated page change goes through
 * SlideMap, which holds isSliding and the view's NonAnimationBlock until the nodes have
 * reappeared. currentPage is a zero-based index into toggles, from 0 to maxPage - 1.
 */
using Gemini.Resource;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using static GeServerAgent.Model.Service.ExpeditionService;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Gemini.Expedition
{
    /// <summary>遠征　クエスト一覧</summary>
    public class ExpeditionQuestMapLayer : PageViewLayerBase<ExpeditionModel>
    {
        [SerializeField]
        private Transform panelForReduction = default;

        [SerializeField]
        private Button moveRightButton = default;

        [SerializeField]
        private Button moveLeftButton = default;

        [SerializeField]
        private Text areaTitleText = default;

        /// <summary>
        /// Parent of every quest node, so shifting its position by one page step moves all nodes
        /// together.
        /// </summary>
        [SerializeField]
        private RectTransform questObjRoot = default;

        /// <summary>
        /// Parent of the edge images created in MakeEdges.
        /// </summary>
        [SerializeField]
        private RectTransform questEdgeRoot = default;

        /// <summary>
        /// Visible viewport; its width sets the page step, the background travel and the node
        /// appearance window.
        /// </summary>
        [SerializeField]
        private RectTransform backgroundMask = default;

        [SerializeField]
        private RectTransform backgroundInsideFrame = default;

        [SerializeField]
        private Image backgroundImage = default;

        [SerializeField]
        private ExpeditionQuestNode spotNode = default;

        [SerializeField]
        private Image spotEdge = default;

        [SerializeField]
        private ToggleGroup toggleGroup = default;

        [SerializeField]
        private Toggle togglePrefab = default;

        /// <summary>
        /// Shown only while the background slides; SlideBackground animates the blur parameter of
        /// its material.
        /// </summary>
        [SerializeField]
        private Image blurMask = default;

        /// <summary>
        /// Drag surface whose pointer moves turn pages.
        /// </summary>
        [SerializeField]
        private Image touchArea = default;

        [SerializeField]
        private SpriteAtlasSetting expeditionAtlasSetting = default;

        #region 定数
        /// <summary>
        /// Fraction of the mask width that neighbouring pages share: one page step is width × (1 −
        /// 0.22), e.g. 780 for a mask 1000 wide.
        /// </summary>
        private readonly float fixedRatio = 0.22f;
        /// <summary>
        /// Page number from which MakeMap builds spots one per frame; it is also passed to
        /// GetSpots.
        /// </summary>
        private readonly int secondPage = 2;
        private readonly float toggleGroupMargin = 15f;

        /// <summary>
        /// Seconds of background slide per page crossed.
        /// </summary>
        private readonly float mapMoveTime = 0.2f;

        private readonly float adjustmentValue = 1f;

        /// <summary>クエスト登場にかかる時間</summary>
        private readonly float questAppearTime = 0.5f;

        private readonly string backgroundBlurParam = "_Blur";
        #endregion
        #region プロパティ
        /// <summary>
        /// long.MinValue means no area has been built yet, so Initialize skips ResetMap the first
        /// time.
        /// </summary>
        private long currentAreaId = long.MinValue;
        /// <summary>
        /// One toggle per page; the list index is the page index used by currentPage.
        /// </summary>
        private List<Toggle> toggles = null;

        /// <summary>
        /// Quest nodes keyed by spot id, filled by MakeQuest.
        /// </summary>
        private Dictionary<long, ExpeditionQuestNode> questNodes;

        private AreaInfoForQuestView areaInfo;

        private RectTransform backgroundImageRect;

        /// <summary>ページ数</summary>
        private int maxPage;
        /// <summary>今何ページ目にいるか</summary>
        private int currentPage;

        private Dictionary<string, Sprite> questIconResource;

        private string areaResourceStr;

        /// <summary>
        /// Captured in ViewLayerBind and restored whenever the map returns to page 0 without
        /// animation.
        /// </summary>
        private Vector2 firstMapObjectRootPos;
        private Vector2 firstBackgroundImagePos;

        /// <summary>
        /// True from the start of a slide until the nodes have finished appearing; drag events are
        /// ignored meanwhile.
        /// </summary>
        private bool isSliding;

        private enum Direction
        {
            Right,
            Left,
        }
        private enum Adjustment
        {
            Add,
            Subtraction,
        }
        #endregion

        public class ShowArg
        {
            public long AreaId { get; }
            public ShowArg(long areaId) { AreaId = areaId; }
        }

        public override SceneFlag MySceneFlag => SceneFlag.Expedition;

        protected override DestinationPageType MyPageType => default(DestinationPageType);

        public override ViewLayerFlagName MyLayerFlagName => ViewLayerFlagName.ExpeditionQuestMap;

        protected override UiSceneType? MySceneType => UiSceneType.ExpeditionMapPage;

        public SpriteAtlas ExpeditionAtlas => expeditionAtlasSetting.GetCachedSpriteAtlas();

        protected override void ViewLayerBind(SceneModel model)
        {
            moveRightButton.OnClick(_ => SwitchPage(Direction.Right));
            moveLeftButton.OnClick(_ => SwitchPage(Direction.Left));

            var expeditionModel = model.FindModel<ExpeditionModel>();
            // Initialize runs whenever the model asks for the map; the layer stays hidden until
            // then.
            expeditionModel.OnShowQuestMap = Initialize;
            gameObject.SetActive(false);

            // マップ移動
            touchArea.OnPointerMoveAsObservable()
                     .Where(moveData => !TwoFingersZoomControl.Instance.IsInTwoFingerMode) // キャラモデル２本指ズーム中には動かす機能を止める
                     .Where(d => d.Dragging)
                     .Where(_ => !isSliding)
                     .Subscribe(async moveData =>
                     {
                         // A leftward drag (negative x delta) moves to the next page. Every drag
                         // event outside a running slide requests one, and SlideMap returns at once when the target
                         // equals the current page.
                         var direction = moveData.DraggingDelta.x < 0 ? Direction.Right : Direction.Left;
                         await SwitchPage(direction);
                     })
                     .AddTo(touchArea);

            // Start positions are taken before any slide, for ShowFirstPage and ResetMap.
            firstMapObjectRootPos = questObjRoot.anchoredPosition;
            backgroundImageRect = backgroundImage.transform as RectTransform;
            firstBackgroundImagePos = backgroundImageRect.anchoredPosition;
        }

        /// <summary>方向指定でのページ切り替え</summary>
        /// <param name="direction">方向指定す</param>
        private async Task SwitchPage(Direction direction)
        {
            var nextPage = 0;
            switch (direction)
            {
                case Direction.Right:
                    // Clamping keeps the target within 0 to maxPage - 1; on the last page Right
                    // gives the current page, and SlideMap then does nothing.
                    nextPage = Mathf.Min(currentPage + 1, maxPage - 1);
                    break;
                case Direction.Left:
                    nextPage = Mathf.Max(currentPage - 1, 0);
                    break;
            }

            await SlideMap(nextPage);
            // Turning this toggle on lets the group switch the old one off; its listener calls
            // SlideMap with the current page, which returns at once.
            toggles[currentPage].isOn = true;
        }

        private void SwitchPagerButton()
        {
            // Arrows are hidden at the ends: no right arrow on the last page, no left arrow on
            // page 0.
            moveRightButton.gameObject.SetActive(currentPage < maxPage - 1);
            moveLeftButton.gameObject.SetActive(0 < currentPage);
        }

        /// <summary>マップスライド</summary>
        /// <param name="nextPage">移動先のページ</param>
        private async Task SlideMap(int nextPage)
        {
            if (currentPage == nextPage)
            {
                /// 今と同じページに移動する場合には何もしない
                return;
            }

            var direction = currentPage < nextPage ? Direction.Right : Direction.Left;
            isSliding = true;

            /// ビューをブロック
            var currentBlockerState = SceneModel.View.NonAnimationBlock;
            SceneModel.View.NonAnimationBlock = true;

            /// ほかのスポットを消して見えないように
            SlideQuests(nextPage);

            blurMask.gameObject.SetActive(true);
            // The background must finish moving before currentPage changes, because
            // SlideBackground reads the old page and AppearNodes reads the new one.
            await StartCoroutine(SlideBackground(nextPage));

            /// SlideMap()の先頭でチェックしているので等しくはならない
            currentPage = nextPage;
            SwitchPagerButton();
            blurMask.gameObject.SetActive(false);

            // Nodes reappear only for the window of the new page.
            await StartCoroutine(AppearNodes(direction));

            /// ビューブロックを元に戻す
            SceneModel.View.NonAnimationBlock = currentBlockerState;
            isSliding = false;
        }

        private void ShowFirstPage()
        {
            // Already on page 0: nothing is moved or shown again, and the toggles are left as they
            // are.
            if (currentPage == 0)
            {
                return;
            }

            IndicateQuest();

            // The positions jump back directly, with no animation.
            questObjRoot.anchoredPosition = firstMapObjectRootPos;
            backgroundImageRect.anchoredPosition = firstBackgroundImagePos;

            toggles[currentPage].isOn = false;

            currentPage = 0;
            SwitchPagerButton();

            // currentPage is already 0 when this toggle turns on, so its listener's SlideMap(0)
            // returns at once instead of animating.
            toggles[currentPage].isOn = true;
        }

        /// <summary>クエストを指定ページー分移動する</summary>
        /// <param name="nextPage">移動先のページ</param>
        private void SlideQuests(int nextPage)
        {
            /// 近くのクエストを消す
            HideQuest();

            /// 移動先を計算する

            /// ボタンが押されてページがスライドするとき、移動先に現れているクエストを消してから移動させるため
            /// ページ番号が大きくなるに従ってマスクの右に離れていく感覚で移動させる(左スライド)
            /// そのため、次のページが小さい数字なら移動先は正、次のページが大きい数字なら負の値になるように
            var moveDistance = (currentPage - nextPage) * (backgroundMask.sizeDelta.x - backgroundMask.sizeDelta.x * fixedRatio);

            // Example: mask 1000 wide, page 0 to 1 gives (0 − 1) × 780 = −780, so content moves
            // one page step left; the nodes were hidden first, so the jump is not visible.
            questObjRoot.localPosition = new Vector2(questObjRoot.GetLocalX() + moveDistance, questObjRoot.GetLocalY());
        }

        /// <summary>背景をスライド生成する</summary>
        /// <param name="nextPage">移動先のページ</param>
        private IEnumerator SlideBackground(int nextPage)
        {
            var startPos = backgroundImageRect;

            // Each page crossed moves the background by its width beyond the mask, divided by
            // maxPage − 1; e.g. image 2560, mask 1000, 3 pages gives 780 per page. maxPage is at
            // least 2 here, since with one page every target equals the current page.
            var targetPos = backgroundImageRect.GetLocalX() + (currentPage - nextPage) * ((backgroundImageRect.sizeDelta.x - backgroundMask.sizeDelta.x) / (maxPage - 1));

            // Time grows with the pages crossed: two pages take 0.4 seconds.
            var moveTime = Mathf.Abs(currentPage - nextPage) * mapMoveTime;
            var blurValue = 0f;
            for (var currentTime = 0f; currentTime <= moveTime; currentTime += Time.deltaTime)
            {
                // The y position is held at 0 throughout the slide.
                backgroundImageRect.localPosition = CubicIn(currentTime, moveTime, startPos.localPosition, new Vector2(targetPos, 0));
                if (currentTime <= moveTime / 2f)
                {
                    // Blur rises over the first half to 2 per page crossed, e.g. 2 for one page
                    // and 4 for two.
                    blurValue = Mathf.Lerp(0, 2 * Math.Abs(currentPage - nextPage), currentTime / (moveTime / 2f));
                    blurMask.material.SetFloat(backgroundBlurParam, blurValue);
                }
                else if (moveTime / 2f < currentTime)
                {
                    // The second half fades from the blur reached in the first half back to 0.
                    var fadeOutTime = (currentTime - (moveTime / 2f)) / (moveTime / 2f);
                    var fadeOutBlurValue = Mathf.Lerp(blurValue, 0, fadeOutTime);
                    blurMask.material.SetFloat(backgroundBlurParam, fadeOutBlurValue);
                }
                yield return null;
            }
            // The loop can stop short of moveTime, so the final position and a zero blur are set
            // explicitly.
            backgroundImageRect.localPosition = new Vector2(targetPos, 0);
            blurMask.material.SetFloat(backgroundBlurParam, 0);
        }

        /// <summary>
        /// Cubic ease-in: with t = currentTime / totaltime it returns min + (max − min) × t³, so
        /// halfway through only 12.5% of the distance is covered.
        /// </summary>
        private Vector2 CubicIn(float currentTime, float totaltime, Vector2 min, Vector2 max)
        {
            max = max - min;
            currentTime /= totaltime;
            return max * currentTime * currentTime * currentTime + min;
        }

        private void IndicateQuest()
        {
            foreach (var node in questNodes.Values)
            {
                node.SetActive();
            }
        }

        private void HideQuest()
        {
            foreach (var node in questNodes.Values)
            {
                node.SetInActive();
            }
        }

        /// <summary>クエスト登場演出</summary>
        /// <param name="direction">スライドの向き</param>
        private IEnumerator AppearNodes(Direction direction)
        {
            // The window covers the new page in the quest root's coordinates: it starts one node
            // width before page × step and spans one mask width, e.g. mask 1000, node 100, page 1
            // gives x from 680 to 1680. The y value centres a node vertically.
            var leftEnd = new Vector3(currentPage * (backgroundMask.sizeDelta.x * (1 - fixedRatio)) - spotNode.Rect.sizeDelta.x, (backgroundMask.sizeDelta.y - spotNode.Rect.sizeDelta.y) / 2f);
            var rightEnd = new Vector3(leftEnd.x + backgroundMask.sizeDelta.x, (backgroundMask.sizeDelta.y - spotNode.Rect.sizeDelta.y) / 2f);
            // Nodes appear starting from the edge the map came in from: a right slide starts at
            // the left end.
            var startingPoint = direction == Direction.Right ? leftEnd : rightEnd;

            // Only nodes inside the window are animated, nearest to the starting point first.
            var appearNodes = questNodes.Values
                              .Where(node => leftEnd.x <= node.Rect.GetLocalX() && node.Rect.GetLocalX() <= rightEnd.x)
                              .OrderBy(node => (node.Rect.localPosition - startingPoint).magnitude)
                              .ToArray();

            // Counts every animation whose completion callback must fire; the loop at the end
            // waits until each one has reported back.
            var totalAppearObjCount = appearNodes.Length;
            var appearNodeCount = 0;
            var outSideAppearNodes = new List<ExpeditionQuestNode>();
            foreach (var node in appearNodes)
            {
                /// 画面に表示されていないノードに繋がる線を先に表示させる
                foreach (var connectId in node.ConnectSpotIds)
                {
                    // Connected nodes that are not built yet are skipped.
                    if (!questNodes.TryGetValue(connectId, out var connectNode))
                    {
                        continue;
                    }
                    // A connection leading outside the window shows that outside node's edges only
                    // once, and the node is added to the count.
                    if (connectNode.Rect.GetLocalX() < leftEnd.x || rightEnd.x < connectNode.Rect.GetLocalX())
                    {
                        if (!outSideAppearNodes.Contains(connectNode))
                        {
                            outSideAppearNodes.Add(connectNode);
                            totalAppearObjCount++;
                            connectNode.AppearEdges(questAppearTime, () => appearNodeCount++);
                        }
                    }
                }

                // One node starts per frame, which staggers their appearance.
                StartCoroutine(node.AppearLittleByLittle(questAppearTime, () => appearNodeCount++));
                yield return null;
            }

            while (appearNodeCount < totalAppearObjCount)
            {
                yield return null;
            }
        }

        /// <summary>エリアのマップの作成</summary>
        /// <param name="arg">表示するエリアの指定</param>
        private async Task Initialize(ShowArg arg)
        {
            // Hidden while the map is rebuilt or refreshed, and shown again once its content is
            // set up.
            gameObject.SetActive(false);
            // Same area as last time: nodes and toggles are kept, and the view returns to page 0.
            if (currentAreaId == arg.AreaId)
            {
                ShowFirstPage();
                foreach (var node in questNodes)
                {
                    node.Value.RefreshNode(backgroundMask, SceneModel);
                }
                gameObject.SetActive(true);
                return;
            }

            var currentBlockerState = SceneModel.View.NonAnimationBlock;
            /// マップが完成するまでは遷移拒否
            SceneModel.View.NonAnimationBlock = true;

            // ResetMap runs only when an earlier area was built.
            if (currentAreaId != long.MinValue)
            {
                ResetMap();
            }
            currentAreaId = arg.AreaId;

            areaInfo = ExpeditionService.Instance.GetAreaInfoForQuest(arg.AreaId);

            /// クエストマップのエリア名
            areaTitleText.text = areaInfo.AreaName;

            /// スポットアイコンのリソースを読み込む
            areaResourceStr = "image/expedition/iconset/" + areaInfo.IconResourceSetDirectory;
            // Loaded without caching; the same path is also handed to each node.
            questIconResource = await ImageManager.Instance.LoadSpritesWithoutCache(areaResourceStr + ".ab");


            /// マップの背景を読み込む
            backgroundImage.sprite = await BackgroundImageSetting.CreateInstance("Expedition/QuestMapBackground/" + areaInfo.BackgroundResourceId).Load(true);
            // Native size makes the sprite's own width drive the background travel in
            // SlideBackground.
            backgroundImage.SetNativeSize();

            /// マップのスポットを生成
            var spots = ExpeditionService.Instance.GetSpots(areaInfo.AreaId, backgroundMask.sizeDelta.x, backgroundMask.sizeDelta.x * fixedRatio, secondPage);
            // maxPage is the PageNumber of the last spot in enumeration order, and it equals the
            // number of toggles.
            maxPage = spots.Last().Value.PageNumber;

            // currentPage is 0 here, so only the right arrow can show, and only when there is more
            // than one page.
            SwitchPagerButton();
            MakePagerToggle(maxPage);

            gameObject.SetActive(true);
            // The handle is kept so ResetMap can stop a build still running when another area is
            // opened.
            makeMapCoroutine = StartCoroutine(MakeMap(spots));

            SceneModel.View.NonAnimationBlock = currentBlockerState;
            return;
        }

        private Coroutine makeMapCoroutine = null;
        private IEnumerator MakeMap(IReadOnlyDictionary<long, GeServerAgent.Model.Service.ExpeditionService.MapSpot> spots)
        {
            var questNodeRect = spotNode.GetComponent<RectTransform>();

            /// ノードの一覧を作る
            questNodes = new Dictionary<long, ExpeditionQuestNode>();
            foreach (var spot in spots)
            {
                /// クエスト、クエスト同士をつなぐ線の生成
                if (secondPage <= spot.Value.PageNumber)
                {
                    /// 2ページ目以降のスポットは1フレームずつ生成する
                    yield return null;
                }

                /// クエストのつながりを表すリンクを作る
                var spotConnectList = spot.Value.Connect1List.Union(spot.Value.Connect2List);
                MakeQuest(spot.Value.CoodinateOnMapX, spot.Value.CoodinateOnMapY, spot.Key, spotConnectList);
                // MakeQuest runs first so questNodes already holds spot.Key when MakeEdges
                // attaches edges.
                MakeEdges(spots, spot, questNodeRect);
            }
        }

        private void MakeQuest(float questCoodinateX, float questCoodinateY, long spotId, IEnumerable<long> spotConnectList)
        {
            /// クエスト生成
            var node = Instantiate(spotNode, questObjRoot);
            (node.transform as RectTransform).anchoredPosition = new Vector3(questCoodinateX, questCoodinateY);
            // Last sibling draws above nodes created earlier.
            node.gameObject.transform.SetAsLastSibling();

            /// ノードを初期化する
            node.Initialize(spotId, areaResourceStr, questIconResource, backgroundInsideFrame, ExpeditionAtlas, spotConnectList, this, SceneModel);
            // Dictionary.Add throws if a spot id appears twice.
            questNodes.Add(spotId, node);
            node.gameObject.SetActive(true);
        }

        /// <summary>スポット同士をつなぐ線を生成</summary>
        /// <param name="nodeRect">スポットのRectTransform</param>
        private void MakeEdges(IReadOnlyDictionary<long, MapSpot> spots, KeyValuePair<long, MapSpot> spot, RectTransform nodeRect)
        {
            foreach (var connectSpotId in spot.Value.Connect1List)
            {
                // The indexer throws KeyNotFoundException if a connected id is not in spots.
                var toCoodinate = new Vector2(spots[connectSpotId].CoodinateOnMapX, spots[connectSpotId].CoodinateOnMapY);
                var fromCoodinate = new Vector2(spot.Value.CoodinateOnMapX, spot.Value.CoodinateOnMapY);
                var dif = toCoodinate - fromCoodinate;
                var edge = Instantiate(spotEdge, questEdgeRoot);
                edge.GetComponent<CalcDiscardRange>().Initialize(backgroundInsideFrame);
                var edgeRect = edge.transform as RectTransform;

                var connectToPos = spots[connectSpotId];
                // The edge sits at the connected spot's coordinates plus half a node size, is
                // stretched to the distance between the spots and rotated to point along the
                // from-to direction.
                edgeRect.anchoredPosition = new Vector2(connectToPos.CoodinateOnMapX, connectToPos.CoodinateOnMapY) + nodeRect.sizeDelta / 2;
                edgeRect.SetWidth(dif.magnitude, false);
                edgeRect.rotation = Quaternion.FromToRotation(Vector3.right, dif);
                // The edge is registered with this spot's node.
                questNodes[spot.Key].AddConnectEdge(edge);
                edge.gameObject.SetActive(true);
            }            
        }

        private void MakePagerToggle(int toggleCount)
        {
            toggles = new List<Toggle>();
            var togglePrefabSize = togglePrefab.GetComponent<RectTransform>().sizeDelta;

            for (var i = 0; i < toggleCount; i++)
            {
                var newToggle = Instantiate(togglePrefab, toggleGroup.transform);
                newToggle.group = toggleGroup;
                // Only the first toggle starts on, matching page 0.
                newToggle.isOn = i == 0;
                // Copies the loop variable so each listener slides to its own page.
                var indexForClick = i;
                newToggle.onValueChanged.AddListener(async isOn =>
                {
                    // Only turning on slides; the false event the group sends when it turns a
                    // toggle off is ignored.
                    if (isOn)
                    {
                        await SlideMap(indexForClick);
                    }
                });

                toggles.Add(newToggle);
            }

            (toggleGroup.transform as RectTransform).sizeDelta = new Vector2(togglePrefabSize.x * toggleCount + toggleGroupMargin, togglePrefabSize.y);
            toggleGroup.gameObject.SetActive(true);
        }


        /// <summary>
        /// Entering or leaving needs no work; the map is built in Initialize.
        /// </summary>
        protected override async Task OnEnterViewLayer(bool isFirstEnter)
        {
            await Task.CompletedTask;
        }

        protected override async Task OnLeaveViewLayer()
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Clears the layer before another area is built: toggles are destroyed, positions and page
        /// reset, a running MakeMap stopped so it cannot add nodes later, and the nodes destroyed.
        /// </summary>
        private void ResetMap()
        {
            if (toggles != null)
            {
                foreach (var toggle in toggles)
                {
                    Destroy(toggle.gameObject);
                }
            }
            toggles = null;
            questObjRoot.anchoredPosition = firstMapObjectRootPos;
            backgroundImageRect.anchoredPosition = firstBackgroundImagePos;

            currentPage = 0;
            if (makeMapCoroutine != null)
            {
                StopCoroutine(makeMapCoroutine);
                makeMapCoroutine = null;
            }

            ClearList();
        }
        private void ClearList()
        {
            // Nothing to destroy when no map was built.
            if (questNodes == null)
            {
                return;
            }
            foreach (var node in questNodes.Values)
            {
                Destroy(node.gameObject);
            }
            // questNodes stays null until MakeMap creates a new dictionary.
            questNodes = null;
        }

        /// <summary>
        /// Page hooks also complete at once.
        /// </summary>
        protected override async Task OnEnterPage(bool isFirstEnter)
        {
            await Task.CompletedTask;
        }
        protected override async Task OnLeavePage()
        {
            await Task.CompletedTask;
        }
    }
}
