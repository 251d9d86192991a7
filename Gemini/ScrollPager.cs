/*
 * Auto-advancing carousel that shows a list of page contents through two fixed slots, page0 and
 * page1. SetPages replaces the contents and builds one toggle per page when there are two or more.
 * The arrow buttons and the Update timer change the selected toggle, and its listener calls
 * SetIndex, which tweens a continuous position. UpdatePosition turns that position into which
 * pages sit in the two slots and how far page0 is shifted left. currentPage counts laps, so
 * wrapping past either end keeps scrolling in the same direction.
 */
namespace Gemini
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using Gemini.Resource.Cache;
  using UniRx;
  using UnityEngine;
  using UnityEngine.UI;

  public class ScrollPager : MonoBehaviour
  {
    [SerializeField]
    private RectTransform page0;
    [SerializeField]
    private RectTransform page1;
    [SerializeField]
    private Button leftButton;
    [SerializeField]
    private Button rightButton;
    [SerializeField]
    private ToggleGroup toggleGroup;
    [SerializeField]
    private GameObject togglePrefab;
    /// <summary>
    /// Seconds between automatic advances; also the value the timer restarts from after any move.
    /// </summary>
    [SerializeField]
    private float interval = 2f;
    [SerializeField]
    private Image frame;

    private List<Page> pages = new List<Page>();
    private List<Toggle> toggles = new List<Toggle>();
    /// <summary>
    /// Counts down in Update by the UI time node's delta; an advance fires when it drops below
    /// zero.
    /// </summary>
    private float waitTime;
    /// <summary>
    /// Selected page, kept between 0 and pages.Count - 1 by MoveIndex.
    /// </summary>
    private int currentIndex;
    /// <summary>
    /// Laps: it goes up when an advance passes the last page and down when one passes the first.
    /// SetIndex multiplies it by the page count, so the target position keeps growing or shrinking
    /// across the wrap.
    /// </summary>
    private int currentPage;
    /// <summary>
    /// Last position applied, in page units; it can exceed the page count or go negative. Each
    /// tween starts from it.
    /// </summary>
    private float currentPosition;
    private bool initialized;
    /// <summary>
    /// The running tween, disposed before a new one starts or when the pages are cleared.
    /// </summary>
    private IDisposable moveStream;

    #region Public

    /// <summary>
    /// The rects passed in are taken over: the next SetPages call destroys their GameObjects
    /// through Clear. Clear also sets currentPosition to 0, so new pages start on the first one.
    /// </summary>
    public void SetPages(List<RectTransform> pages)
    {
      if (!this.initialized) {
        this.Initialize();
      }

      this.Clear();

      // 各ページのコンポーネント作成
      this.pages = pages
        .Select(p => new Page(p))
        .ToList();

      // ページが一つ以下ならページ送りは無し
      if (pages.Count >= 2) {
        // ページ送り用トグル作成
        for (var i = 0; i < pages.Count; i++) {
          // One toggle per page, in the same order as pages, so toggle i selects page i.
          var toggle = UnityEngine.Object.Instantiate(this.togglePrefab, this.toggleGroup.transform).GetComponent<Toggle>();
          toggle.group = this.toggleGroup;
          // isOn is set before the listener is added, so the initial state does not start a tween.
          toggle.isOn = i == 0;
          var index = i;
          toggle.onValueChanged.AddListener((bool isOn) => {
            // Only the toggle being turned on moves the pages, so the off event of the toggle it
            // replaces is ignored.
            if (isOn) {
              this.SetIndex(index);
            }
          });
          
          this.toggles.Add(toggle);
        }

        this.leftButton.gameObject.SetActive(true);
        this.rightButton.gameObject.SetActive(true);
        this.toggleGroup.gameObject.SetActive(true);
      } else {
        this.leftButton.gameObject.SetActive(false);
        this.rightButton.gameObject.SetActive(false);
        this.toggleGroup.gameObject.SetActive(false);
      }

      // Restarts the timer so the first automatic advance comes a full interval after the pages
      // appear.
      this.waitTime = this.interval;

      // 現在の位置を反映
      this.UpdatePosition(this.currentPosition);
    }

    /// <summary>
    /// Restarts the countdown so the next automatic advance is a full interval away.
    /// </summary>
    public void ResetInterval()
    {
      this.waitTime = this.interval;
    }

    #endregion

    #region Private

    /// <summary>
    /// Runs once, on the first SetPages call: it loads the frame sprite, moves page1 one page width
    /// to the right of page0 and registers the arrow buttons.
    /// </summary>
    private void Initialize()
    {
      // 枠画像
      this.frame.sprite = SpriteAtlasCache.Instance.GachaSceneAtlas.GetSprite("Gacha_TicketALL_frame");
      ScreenUtil.SetPosition(this.frame.gameObject, null, new Vector2(-2f, 0f), new Vector2(0.5f, 0f));

      // ページ2をずらす
      this.page1.anchoredPosition += new Vector2(this.page0.rect.width, 0f);

      // クリックリスナー登録
      this.leftButton.onClick.AddListener(() => this.MoveIndex(-1));
      this.rightButton.onClick.AddListener(() => this.MoveIndex(1));

      // The flag keeps page1 from being shifted again and the button listeners from being added
      // twice.
      this.initialized = true;
    }

    /// <summary>
    /// Stops any running tween, destroys the current toggles and page objects, and returns every
    /// counter to the start.
    /// </summary>
    private void Clear()
    {
      foreach (var toggle in this.toggles) {
        UnityEngine.Object.Destroy(toggle.gameObject);
      }
      this.toggles.Clear();

      foreach (var page in this.pages) {
        UnityEngine.Object.Destroy(page.transform.gameObject);
      }
      this.pages.Clear();

      this.moveStream?.Dispose();

      this.waitTime = 0f;
      this.currentIndex = 0;
      this.currentPage = 0;
      this.currentPosition = 0f;
    }

    /// <summary>
    /// 指定したぶんページを送る
    /// </summary>
    private void MoveIndex(int add)
    {
      // ページがなければreturn
      if (this.pages.Count == 0) {
        return;
      }

      // index計算
      this.currentIndex += add;

      // ページまたぎ
      if (this.currentIndex < 0) {
        this.currentPage--;
      } else if (this.currentIndex >= this.pages.Count) {
        this.currentPage++;
      }
      // With 3 pages, advancing from index 2 gives 3, which raises currentPage by one and wraps
      // the index to 0. Turning that toggle on fires its listener, which calls SetIndex to do the
      // actual move.
      this.currentIndex = MathUtil.Mod(this.currentIndex, this.pages.Count);

      // トグル動かす
      this.toggles[this.currentIndex].isOn = true;
    }

    /// <summary>
    /// The target is the index plus laps times page count. With 3 pages at position 2, wrapping to
    /// index 0 on lap 1 gives 0 + 1 × 3 = 3, so the tween moves forward from 2 to 3 instead of back
    /// to 0. A toggle click keeps the current lap, so clicking index 2 from position 3 targets 5.
    /// The timer restarts on every move.
    /// </summary>
    private void SetIndex(int i)
    {
      this.currentIndex = i;
      this.waitTime = this.interval;

      // index動かす
      var from = this.currentPosition;
      var to = this.currentIndex + (this.currentPage * this.pages.Count);
      IEnumerator move = CoroutineUtil.Move(p => this.UpdatePosition(p), t => Mathf.Lerp(from, to, CurveUtil.QuintEaseOut(t)), 2f, () => TimeNode.UI.Delta);

      // The old tween is stopped before the new one starts. The new one begins at currentPosition,
      // which the old tween kept updating, so the pages do not jump. Tying it to the GameObject
      // ends it if the pager is destroyed.
      this.moveStream?.Dispose();
      this.moveStream = 
        Observable.FromCoroutine(_ => move)
        .Subscribe()
        .AddTo(this.gameObject);
    }


    /// <summary>
    /// 指定したindexを中央に表示する
    /// </summary>
    private void SetPage(int index)
    {
      // The given page goes in the left slot and the next one, wrapping, in the right. With 3
      // pages and index 2, page 2 goes left and page 0 goes right; every other page is hidden.
      var page0 = index;
      var page1 = (index + 1) % this.pages.Count;
      for (var i = 0; i < this.pages.Count; i++) {
        if (i != page0 && i != page1) {
          this.pages[i].SetPage(null);
        }
      }

      if (0 <= page0 && page0 < this.pages.Count) {
        this.pages[page0].SetPage(this.page0);
      }

      // With a single page, (0 + 1) % 1 is 0, so this check stops page 0 from being moved into the
      // right slot after the left.
      if (0 <= page1 && page1 < this.pages.Count && page1 != page0) {
        this.pages[page1].SetPage(this.page1);
      }
    }

    /// <summary>
    /// 指定した座標のページを表示するように位置調整する
    /// </summary>
    private void UpdatePosition(float pos)
    {
      // ページがなければ何もしない
      if (this.pages.Count == 0) {
        return;
      }
      
      // ページが一つの時は固定
      if (this.pages.Count == 1) {
        // A single page is pinned to the first slot at zero offset, and the stored position is
        // reset to 0.
        this.currentPosition = 0f;
        this.SetPage(0);
        this.page0.anchoredPosition = Vector2.zero;
        return;
      }

      // The raw, unwrapped value is stored so the next tween starts from it.
      this.currentPosition = pos;

      // ページ内でループ
      pos = MathUtil.Mod(pos, (float)this.pages.Count);
      // A wrapped result equal to the page count is treated as 0.
      pos = (pos >= this.pages.Count) ? 0f : pos;

      // 個別ページ処理
      this.SetPage(Mathf.FloorToInt(pos));
      // The whole part picks the pages and the fraction shifts the left slot. Raw position 5.25
      // with 3 pages wraps to 2.25: page 2 goes left, page 0 goes right, and page0 moves left by a
      // quarter of its width.
      this.page0.anchoredPosition = new Vector2(-(pos % 1f) * this.page0.rect.width, 0f);
    }

    #endregion

    #region MonoBehaviour

    private void Update()
    {
      // ページが１つ以下なら一瞬で終了
      if (this.pages.Count <= 1) {
        // With one page or none there is nothing to advance, so the timer does not run.
        return;
      }

      this.waitTime -= TimeNode.UI.Delta;

      if (this.waitTime < 0f) {
        this.waitTime = this.interval;
        this.MoveIndex(1);
      }
    }

    #endregion

    #region Child

    /// <summary>
    /// 管理用のページクラス
    /// 要素を元に親ではなく前のオブジェクトに移し、大きさや位置を揃えた
    /// </summary>
    public class Page
    {
      /// <summary>
      /// The page's content rect, moved between the two slots by SetPage.
      /// </summary>
      public RectTransform transform;

      public Page(RectTransform transform)
      {
        this.transform = transform;
      }

      /// <summary>
      /// Reparents the content into the given slot and stretches it to fill it (anchors 0 to 1,
      /// zero offset and size delta), then shows it. Null only hides it and leaves its parent
      /// unchanged.
      /// </summary>
      public void SetPage(RectTransform page)
      {
        // pageがnullの場合は自身を非表示
        if (page == null) {
          this.transform.gameObject.SetActive(false);
          return;
        }

        // 移動
        this.transform.SetParent(page);

        // サイズ調整
        this.transform.anchorMin = Vector2.zero;
        this.transform.anchorMax = Vector2.one;
        this.transform.anchoredPosition = Vector2.zero;
        this.transform.sizeDelta = Vector2.zero;

        this.transform.gameObject.SetActive(true);
      }
    }

    #endregion
  }
}
