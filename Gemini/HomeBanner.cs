/*
 * Runs a looping home-screen banner carousel. Two images show adjacent banners and slide by a
 * fractional position, and one toggle per banner shows and selects the current page. The arrow
 * buttons and the timer in Update step the index and turn a toggle on, and that toggle's listener
 * calls SetIndex to animate. The position keeps growing across wraps, so stepping past the last
 * banner keeps scrolling forward instead of jumping back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class HomeBanner : MonoBehaviour
    {
        public class Banner
        {
            public Banner(GeServerAgent.Model.Entity.ViewModel.Home.HomeBannerEntity banner, Sprite sprite)
            {
                this.banner = banner;
                this.sprite = sprite;
            }

            public GeServerAgent.Model.Entity.ViewModel.Home.HomeBannerEntity banner;
            public Sprite sprite;
        }

        [SerializeField] private Image image0;
        [SerializeField] private Image image1;
        [SerializeField] private Button button;
        [SerializeField] private Button leftButton;
        [SerializeField] private Button rightButton;
        [SerializeField] private ToggleGroup toggleGroup;
        [SerializeField] private GameObject togglePrefab;
        [SerializeField] private float interval = 2;

        // IModel.Bindできない環境なので処理先で定義する動作に
        public Func<GeServerAgent.Model.Entity.ViewModel.Home.HomeBannerEntity, Task> OnClick { get; set; }

        private List<Banner> banners = new List<Banner>();
        private List<Toggle> toggles = new List<Toggle>();
        private float waitTime;
        /// <summary>
        /// currentIndex stays within [0, count), and currentPage counts wraps past either end.
        /// Together they give currentIndex + currentPage * count, an unwrapped position used as the
        /// animation target.
        /// </summary>
        private int currentIndex;
        private int currentPage;
        private float currentPosition;
        private bool initialized = false;
        private bool _doAnimation = true;

        private IDisposable moveStream = null;

        public void Load(SceneModel model)
        {
            var banners = model.FindModel<HomeModel>()
                .Resource.Banners.Select(b => new Banner(b.banner, b.sprite)).ToList();
            _doAnimation = true;

            if (banners.Count == 0)
            {
                this.gameObject.SetActive(false);
            }
            else
            {
                this.gameObject.SetActive(true);
                SetBanners(banners);
            }
        }

        public void StopAnimation()
        {
            _doAnimation = false;
        }

        /// <summary>
        /// dataを扱えるようになったら中身を入れ替える
        /// </summary>
        public void SetBanners(List<Banner> banners)
        {
            // Initialization runs only once, so the button handlers are not registered again on
            // each reload.
            if (!initialized) Initialize();

            Clear();
            this.banners = banners;

            for (int i = 0; i < banners.Count; i++)
            {
                var toggle = Instantiate(togglePrefab, toggleGroup.transform).GetComponent<Toggle>();
                toggle.group = toggleGroup;
                // The toggle is set before its listener is added, so turning the first toggle on
                // does not start an animation.
                toggle.isOn = i == 0;
                var index = i;
                toggle.onValueChanged.AddListener(isOn =>
                {
                    if (isOn) SetIndex(index);
                });
                toggles.Add(toggle);
            }

            waitTime = interval;
            UpdatePosition(currentPosition);
        }

        private void Initialize()
        {
            button.OnClick(async _ => await DoActionAsync());
            leftButton.OnClick(_ => MoveIndex(-1));
            rightButton.OnClick(_ => MoveIndex(+1));

            initialized = true;
        }

        private void Clear()
        {
            foreach (var toggle in toggles)
            {
                Destroy(toggle.gameObject);
            }
            toggles.Clear();
            banners.Clear();

            moveStream?.Dispose();

            waitTime = 0;
            currentIndex = 0;
            currentPage = 0;
            currentPosition = 0;
        }

        private async Task DoActionAsync()
        {
            if (banners.Count == 0 || OnClick == null) return;

            await OnClick(banners[currentIndex].banner);
        }

        private void MoveIndex(int add)
        {
            if (banners.Count == 0) return;

            currentIndex += add;
            // Example with 3 banners: index 2 plus 1 gives 3, so the page becomes 1 and the index
            // wraps to 0. SetIndex then targets 0 + 1 * 3 = 3, one step past position 2.
            if (currentIndex < 0) currentPage--;
            else if (currentIndex >= banners.Count) currentPage++;

            currentIndex = MathUtil.Mod(currentIndex, banners.Count);
            // Turning the toggle on fires its listener, which calls SetIndex to start the move.
            toggles[currentIndex].isOn = true;
        }

        private void SetIndex(int i)
        {
            currentIndex = i;
            // Resetting the wait makes the timer wait a full interval after any change, manual or
            // automatic.
            waitTime = interval;

            var from = currentPosition;
            // A toggle clicked directly keeps the current page, so the target stays within the
            // same lap.
            var to = currentIndex + currentPage * banners.Count;
            var move = CoroutineUtil.Move<float>(
                p => UpdatePosition(p),
                t => Mathf.Lerp(from, (float)to, CurveUtil.QuintEaseOut(t)),
                2,
                () => TimeNode.UI.Delta);

            // Disposing the running move lets the new one start from wherever the old one stopped.
            moveStream?.Dispose();
            moveStream = Observable.FromCoroutine(_ => move).Subscribe().AddTo(gameObject);
        }

        private void UpdatePosition(float pos)
        {
            if (banners.Count == 0) return;
            // A single banner fills both images and is never offset.
            if (banners.Count == 1)
            {
                currentPosition = 0;
                image0.sprite = banners[0].sprite;
                image1.sprite = banners[0].sprite;

                image0.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                return;
            }

            currentPosition = pos;
            // Example with 3 banners at position 5.4: it wraps to 2.4, so image0 shows banner 2
            // and image1 shows banner 0 (ceil 3 mod 3). image0 then moves left by 0.4 of its
            // width.
            pos = MathUtil.Mod(pos, banners.Count);
            // A wrapped value equal to the count is treated as 0, which keeps the floor index in
            // range.
            pos = pos >= banners.Count ? 0 : pos;

            image0.sprite = banners[Mathf.FloorToInt(pos)].sprite;
            image1.sprite = banners[Mathf.CeilToInt(pos) % banners.Count].sprite;

            var rt = image0.GetComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(-(pos % 1) * rt.rect.width, 0);
        }

        private void Update()
        {
            if (!_doAnimation) return;
            if (banners.Count <= 1) return;

            waitTime -= TimeNode.UI.Delta;
            if (waitTime < 0)
            {
                waitTime = interval;
                MoveIndex(+1);
            }
        }
    }
}
