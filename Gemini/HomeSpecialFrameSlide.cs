/*
 * Runs the home screen's special-frame carousel. load rebuilds an ordered list of banners (vote
 * event, panel mission, then each on-sale limited-time product) with one indicator toggle per
 * banner, and hides the whole carousel when no banner was added or a tutorial is active. Update
 * auto-advances after intervalTime seconds, and the arrow buttons and toggles also move between
 * banners and restart that wait. Each move records beforeIndex and currentIndex, places the
 * incoming banner just off one side, and runs a two-second eased coroutine that slides both
 * banners by sweepRange. Clicking the frame opens whatever the current banner stands for.
 */
namespace Gemini
{
    using UnityEngine;
    using UnityEngine.UI;
    using GeServerAgent.Model.Entity.ViewModel.Shop;
    using System.Collections;
    using System.Collections.Generic;
    using Gemini.Resource.Cache;
    using GeServerAgent.Model.Entity.Define;
    using System.Threading.Tasks;
    using System;
    using GeServerAgent.Model.Entity.ViewModel;
    using GeServerAgent.Model.Service;
    using System.Linq;
    using GeServerAgent.Model.Entity.ViewModel.Vote;
    using UniRx;
    using GeServerAgent.Model.Entity.ViewModel.Mission;
    using GeServerAgent.Model.Entity.ViewModel.Item;

    public class HomeSpecialFrameSlide : MonoBehaviour
    {
        /// <summary>
        /// SWEEP(秒)
        /// </summary>
        [SerializeField]
        private float intervalTime = 2.0f;

        /// <summary>
        /// 左ボタン
        /// </summary>
        [SerializeField]
        private Button leftButton;
        /// <summary>
        /// 右ボタン
        /// </summary>
        [SerializeField]
        private Button rightButton;

        // toggle系
        [SerializeField]
        private ToggleGroup toggleGroup;

        /// <summary>
        /// Instantiated once per banner under toggleGroup to serve as that banner's page indicator.
        /// </summary>
        [SerializeField]
        private GameObject togglePrefab;

        /// <summary>
        /// These two lists are kept parallel: toggleList[i] is the indicator for elementList[i],
        /// and currentIndex and beforeIndex index into both.
        /// </summary>
        List<Toggle> toggleList = new List<Toggle>();
        List<GameObject> elementList = new List<GameObject>();

        /// <summary>
        /// 表示調整用
        /// </summary>
        bool isToLeft = true;

        /// <summary>
        /// 移動幅(見えなくなる位置）
        /// </summary>
        readonly int sweepRange = 500;

        /// <summary>
        /// Window for the event variant of the panel-mission logo; the start is inclusive, the end
        /// exclusive, and both are compared against server time.
        /// </summary>
        private readonly DateTime campaignStartAt = DateTime.Parse("2021/12/13 12:00:00");
        private readonly DateTime campaignEndAt = DateTime.Parse("2022/01/12 12:00:00");

        /// <summary>
        /// Index of the banner currently shown or sliding in.
        /// </summary>
        private int currentIndex;

        /// <summary>
        /// Stored by load and used by OnFlameButton to navigate to a product's destination.
        /// </summary>
        private SceneModel SceneModel;

        [SerializeField]
        private GameObject panelMissionButtonObject;
        [SerializeField]
        private Button panelMissionButton;
        [SerializeField]
        private Image panelMissionImage;

        [SerializeField]
        private GameObject voteEventButtonObject;
        [SerializeField]
        private GameObject voteInSessionImage;
        [SerializeField]
        private GameObject voteResultAnnouncedImage;
        [SerializeField]
        private Image voteButtonImage;

        /// <summary>
        /// 要素をインスタンス化したオブジェクトのルート
        /// </summary>
        [SerializeField]
        private GameObject elementRoot;

        /// <summary>
        /// home画面特別枠全体
        /// </summary>
        [SerializeField]
        private HomeSpecialFrame nhpHomeSpecialFrame;

        [SerializeField]
        private Button frameButton;
        public void Awake()
        {
            // Clicks anywhere on the whole frame act on the current banner.
            frameButton.OnClick(btn => OnFlameButton(), 0.5f, null);
        }

        /// <summary>
        /// 生成した動的イベント要素
        /// </summary>
        private List<GameObject> nhpElements = new List<GameObject>();

        /// <summary>
        /// Hooks set by the owner of the carousel. While one is left null, clicking the matching
        /// banner does nothing.
        /// </summary>
        public System.Action showPanelVoteEvent = null;
        /// <summary>
        /// Receives panelMissionButton as its argument.
        /// </summary>
        public System.Action<Button> showPanelMissionDialog = null;

        /// <summary>
        /// 左ボタン
        /// </summary>
        public void OnLeftButton()
        {
            // Restarting the wait stops the auto-advance from firing right after a manual move.
            waitTime = intervalTime;
            MoveIndex(-1);
        }
        /// <summary>
        /// 右ボタン
        /// </summary>
        public void OnRightButton()
        {
            waitTime = intervalTime;
            MoveIndex(+1);
        }

        public async void OnFlameButton()
        {
            // No banners were loaded, so there is nothing to act on.
            if(toggleList.Count==0)
            {
                return;
            }
            // The vote and mission banners are fixed scene objects matched by reference; any other
            // banner is treated as a generated product frame.
            if (elementList[currentIndex] == voteEventButtonObject)
            {
                showPanelVoteEvent?.Invoke();
            }    
            else if (elementList[currentIndex] == panelMissionButtonObject)
            {
                showPanelMissionDialog?.Invoke(panelMissionButton);
            }
            else
            {
                HomeSpecialFrame frame = elementList[currentIndex].GetComponent<HomeSpecialFrame>();
                if(frame != null)
                {
                    NHourProductEntity model = frame.NhpModel;
                    // Navigates to the product's Destination and DestinationId through the scene
                    // loader of the SceneModel stored by load.
                    await SceneModel.Loader.LoadAsync(this.SceneModel, model.Destination, model.DestinationId);
                }
            }
        }

        /// <summary>
        /// 読み込み
        /// </summary>
        public async Task load(SceneModel sceneModel)
        {
            this.SceneModel = sceneModel;
            // 初期化
            foreach (Toggle tgl in toggleList)
            {
                // Toggles and generated product frames are destroyed on every reload, while the
                // vote and mission objects are only reused, so load can run again without leaving
                // duplicates.
                GameObject.Destroy(tgl.gameObject);
            }
            toggleList.Clear();
            elementList.Clear();

            nhpElements.ForEach(e => Destroy(e));
            nhpElements.Clear();

            // Resets the indices, wait timer and start position so that a reload begins on the
            // first banner.
            currentIndex = 0;
            beforeIndex = 0;
            waitTime = intervalTime;
            currentPosition = 0;

            // Next banner slot. It advances only for banners actually added, which fixes the order
            // as vote, then mission, then products.
            int index = 0;

            // Stops any slide still running over the previous contents.
            moveStream?.Dispose();

            //// 投票イベントを表示する
            var voteEvent = VoteEventService.Instance.GetCurrentVoteEvent();
            if(voteEvent != null)
            {
                // Awaited so the vote icon finishes loading before later banners are added.
                await voteEventButtonDeploy(index, voteEvent);
                voteEventButtonObject.gameObject.SetActive(true);
                index ++;
            }
            else
            {
                voteEventButtonObject.gameObject.SetActive(false);
            }

            // 編成ミッション挑戦可能アクトが存在した場合のみ表示する
            if(MissionService.Instance.GetMissionSheetsCanCallenge().Any())
            {
                panelMissionButtonDeploy(index);
                panelMissionButtonObject.gameObject.SetActive(true);
                index ++;
            }
            else
            {
                panelMissionButtonObject.gameObject.SetActive(false);
            }

            var homeModel = SceneModel.FindModel<HomeModel>();
            // Null when no HomeModel is found; no products are shown then.
            List<long> nhpIds = homeModel?.Status.NHPIdsOnSale;

            var nHourProducts = HomeService.Instance.GetNHourProducts();

            if(nHourProducts.Any())
            {
                // Products are ordered by descending Priority, with ties broken by ascending Id.
                // Only products whose Id is in NHPIdsOnSale get a banner.
                foreach (var nhp in nHourProducts.OrderByDescending(n => n.Priority).ThenBy(n => n.Id))
                {
                    if(nhpIds != null && nhpIds.Contains(nhp.Id))
                    {
                        // N時間限定シューター商品一覧を表示
                        await nhpButtonDeploy(index, nhp);
                        index ++;
                    }
                }
            }

            // The carousel is hidden when nothing was added or a tutorial is running; the early
            // return then skips positioning.
            if(toggleList.Count > 0 && !TutorialInfo.Instance.IsTutorialActive())
            {
                this.gameObject.SetActive(true);
            }
            else
            {
                this.gameObject.SetActive(false);
                return;
            }
            // Reached only with at least one banner: places the first banner at the origin and
            // hides the rest.
            initializeElemntPosition();
        }

        /// <summary>
        /// 投票イベントボタンの配備
        /// </summary>
        /// <param name="index"></param>
        /// <param name="voteEvent"></param>
        private async Task voteEventButtonDeploy(int index, VoteEventEntity voteEvent)
        {
            voteEventButtonObject.gameObject.SetActive(true);

            // Registered before the icon is awaited, so the banner's slot is fixed even while its
            // image loads.
            AddElement(voteEventButtonObject, index);

            var imageName = voteEvent.StartAt.ToString("yyyyMMdd");
            // The icon is chosen by IconResourceId plus the start date formatted as yyyyMMdd.
            await HomeEventIconImageSetting.CreateInstance(voteEvent.IconResourceId, imageName).LoadTo(voteButtonImage, true);

            var nowTime = GeServerAgent.ServerProvider.Model.Time.NowOnServer;
            // Before DisplayStartAt the in-session badge shows; from DisplayStartAt onward the
            // results badge replaces it.
            if (nowTime.CompareTo(voteEvent.DisplayStartAt) < 0)
            {
                voteInSessionImage.SetActive(true);
                voteResultAnnouncedImage.SetActive(false);
            }
            else
            {
                voteInSessionImage.SetActive(false);
                voteResultAnnouncedImage.SetActive(true);
            }
        }

        /// <summary>
        /// パネルミッションのボタン表示
        /// </summary>
        /// <param name="index"></param>
        private void panelMissionButtonDeploy(int index)
        {
            panelMissionButtonObject.SetActive(true);

            var nowTime = TimeService.Instance.NowOnServer;
            // Inside the campaign window the event variant of the logo sprite is used; otherwise
            // the regular logo is used.
            if ((campaignStartAt <= nowTime)
                && (campaignEndAt > nowTime))
            {
                panelMissionImage.sprite = SpriteAtlasCache.Instance.MenuAtlas.GetSprite("event_panel_mission_Logo");
            }
            else
            {
                panelMissionImage.sprite = SpriteAtlasCache.Instance.MenuAtlas.GetSprite("panel_mission_Logo");
            }

            AddElement(panelMissionButtonObject, index);
        }

        /// <summary>
        /// N時間商品ボタンの配備
        /// </summary>
        /// <param name="index"></param>
        /// <param name="nhp"></param>
        private async Task nhpButtonDeploy(int index, NHourProductEntity nhp)
        {
            // Each product gets its own copy of the HomeSpecialFrame template under elementRoot.
            // The copy is tracked in nhpElements so that the next load destroys it.
            HomeSpecialFrame nhpFrame = Instantiate(nhpHomeSpecialFrame, elementRoot.transform);
            await nhpFrame.Initialize(nhp);

            nhpElements.Add(nhpFrame.gameObject);
            AddElement(nhpFrame.gameObject, index);
        }

        /// <summary>
        /// 要素を追加する
        /// </summary>
        /// <param name="el"></param>
        /// <param name="index"></param>
        private void AddElement(GameObject el, int index)
        {
            Toggle toggle = Instantiate(togglePrefab, toggleGroup.transform).GetComponent<Toggle>();

            toggle.group = toggleGroup;
            // Only the first banner's indicator starts on; after that the ToggleGroup keeps
            // exactly one indicator selected.
            toggle.isOn = (index == 0);

            // The listener captures this banner's index, so tapping indicator 2 jumps straight to
            // banner 2.
            toggle.onValueChanged.AddListener(isOn =>
            {
                // Ignores taps on the current banner. It also ignores the callback raised when
                // MoveIndex turns a toggle on itself, because currentIndex already equals index by
                // then.
                if (isOn && index != currentIndex)
                {
                    // Direction follows the index: a higher index slides in from the right
                    // (isToLeft true), and a lower one from the left.
                    isToLeft = (index < currentIndex) ? false : true;
                    beforeIndex = currentIndex;
                    currentIndex = index;
                    waitTime = intervalTime;
                    MoveElement();
                }
            });
            toggleList.Add(toggle);
            elementList.Add(el);
                                      

            // The first banner is made visible as soon as it is added.
            if (elementList.Count == 1)
            {
                el.SetActive(true);
            }
        }

        private void initializeElemntPosition()
        {
            bool isFirst = true;
            foreach (GameObject element in elementList)
            {
                if (isFirst)
                {
                    (element.transform as RectTransform).anchoredPosition = new Vector2(0, 0);
                    element.SetActive(true);
                }
                else
                {
                    // All other banners stay hidden until a move slides them in.
                    element.SetActive(false);
                }
                isFirst = false;
            }
        }

        /// <summary>
        /// Banner sliding out during the current move.
        /// </summary>
        private int beforeIndex = 0;

        /// <summary>
        /// Start value for each slide's interpolation. It is only ever set to 0, in load, so every
        /// slide animates from 0 to sweepRange.
        /// </summary>
        float currentPosition = 0;
        void MoveElement()
        {
            // A single banner has nowhere to move, so no slide is started.
            if (toggleList.Count <= 1)
            {
                // 1以下の場合動かない
                return;
            }
            float from = currentPosition;
            int to = sweepRange;

            var target = elementList[currentIndex];

            target.SetActive(true);
            // Places the incoming banner just off-screen on the side it enters from: +500 when
            // moving left, -500 when moving right.
            int add = (isToLeft) ? sweepRange : -sweepRange;
            (target.transform as RectTransform).anchoredPosition = new Vector2(add, 0);

            // Lerps from currentPosition toward sweepRange through QuintEaseOut over 2.0, timed by
            // TimeNode.UI.Delta, and feeds each value to UpdatePosition.
            IEnumerator move = CoroutineUtil.Move<float>(
                p => UpdatePosition(p), 
                t => Mathf.Lerp(from, to, CurveUtil.QuintEaseOut(t)), 
                2.0f, 
                () => TimeNode.UI.Delta
            );

            // Disposing the previous stream stops an unfinished slide, so only the newest slide
            // moves the banners. AddTo ties the new stream to this GameObject's lifetime.
            moveStream?.Dispose();
            moveStream = Observable.FromCoroutine(_ => move)
                .Subscribe()
                .AddTo(this.gameObject);
        }

        IDisposable moveStream;

        float waitTime;
        void Update()
        {
            if (toggleList.Count <= 1)
            {
                // 1以下の場合動かない
                return;
            }
            // Counts down in UI time. When the wait drops below zero, the carousel advances one
            // banner and the wait restarts.
            waitTime -= TimeNode.UI.Delta;
            if (waitTime < 0)
            {
                waitTime = intervalTime;
                MoveIndex(1);
            }
        }

        // 場所の更新
        void UpdatePosition(float position)
        {
            if (toggleList.Count == 0)
            {
                return;
            }
            var before = elementList[beforeIndex];
            var target = elementList[currentIndex];

            // Moving left, the outgoing banner goes from 0 to -sweepRange while the incoming one
            // goes from sweepRange to 0; at position 250 they sit at -250 and 250. Moving right
            // mirrors the signs.
            if (isToLeft)
            {
                (before.transform as RectTransform).anchoredPosition = new Vector2(-position, 0);
                (target.transform as RectTransform).anchoredPosition = new Vector2(sweepRange - position, 0);
            }
            else
            {
                (before.transform as RectTransform).anchoredPosition = new Vector2(position, 0);
                (target.transform as RectTransform).anchoredPosition = new Vector2(-sweepRange + position, 0);
            }
            // The outgoing banner is hidden only when position reaches sweepRange exactly.
            if (position == sweepRange)
            {
                before.SetActive(false);
            }
        }
        void MoveIndex(int add)
        {
            if (toggleList.Count == 0 || add == 0)
            {
                return;
            }
            // befIndex keeps the banner that slid out on the previous move, which may still be
            // visible if that slide was cut short.
            int befIndex = beforeIndex;
            beforeIndex = currentIndex;

            currentIndex += add;

            if (add < 0)
            {
                isToLeft = false;
            }
            else
            {
                isToLeft = true;
            }
            // Wraps around at both ends: with 3 banners, +1 from 2 goes to 0 and -1 from 0 goes to
            // 2.
            if (currentIndex >= toggleList.Count)
            {
                currentIndex = 0;
            }
            else if (currentIndex < 0)
            {
                currentIndex = toggleList.Count - 1;
            }
            // Hides that older banner unless it takes part in this move. With 3 banners,
            // beforeIndex 0 and current 1, advancing gives befIndex 0, beforeIndex 1 and current
            // 2, so banner 0 is hidden. With 2 banners the same step wraps to 0, so banner 0 stays
            // visible.
            if (befIndex != beforeIndex 
                && befIndex != currentIndex)
            {
                elementList[befIndex].SetActive(false);
            }
            // Syncs the indicator. Its listener sees index equal to currentIndex and does not
            // start a second move.
            toggleList[currentIndex].isOn = true;

            MoveElement();

        }
    }   
}
