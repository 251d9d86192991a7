/*
 * Draws one tab as two buttons: an on button shown while the tab is active and an off button shown
 * otherwise, swapped by Activate. Initialize sets labels, sprites and font size and wires both
 * buttons to report the tab index; the off button also moves to x 0 on pointer enter and back to x
 * 30 on exit through a per-frame coroutine. The new, campaign and notice badges are toggled
 * independently of the tab state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

namespace Gemini
{
    /// <summary>
    /// 組織のタブアイコン
    /// </summary>
    public class TabMenuTabIcon : MonoBehaviour
    {
        #region Editor Fields
        // 選択されているタブのボタン
        [SerializeField] protected Button tabOnButton;
        [SerializeField] protected Text tabOnText;
        [SerializeField] protected Image tabOnImage;

        // 選択されていないタブのボタン
        [SerializeField] protected Button tabOffButton;
        [SerializeField] protected Text tabOffText;    
        [SerializeField] protected Image tabOffImage;

        // 新着表示
        [SerializeField] protected GameObject newIcon;
        
        // 通知バッジ
        [SerializeField] protected GameObject noticeIcon0;
        [SerializeField] protected GameObject noticeIcon1;

        [SerializeField] private GameObject userLevelLock;
        [SerializeField] private Text userLevelLockText;
        [SerializeField] private GameObject campaignIcon;
        [SerializeField] private Text campaignText;
        #endregion
        
        #region Fields
        /// <summary>
        /// Rest and hover x positions of the off button: it sits at 30 and moves to 0 when hovered
        /// or clicked.
        /// </summary>
        private static readonly Vector3 TabInitialPosition = new Vector3(30f, 0, 0);
        private static readonly Vector3 TabMoveToPosition = new Vector3(0f, 0, 0);
        private int _tabIndex;
        protected bool isLeftAnim = true;
        /// <summary>
        /// Direction of the latest hover animation; a running ButtonMoveTo stops once this no
        /// longer matches its own direction.
        /// </summary>
        private bool _isMouseHover;
        private const int ReducedFontSize = 16;
        #endregion
        
        #region Event
        public Action<int> OnTabOffButtonClick;
        public Action<int> OnTabOnButtonClick;
        #endregion

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="tabIndex">タブのインデックス</param>
        /// <param name="buttonTitle">ボタンのタイトル</param>
        public void Initialize(int tabIndex, string buttonTitle, Sprite inTabOnSprit, Sprite inTabOffSprit, bool isLeftAnim = true)
        {
            _tabIndex = tabIndex;
            
            // Turns the two-character sequence backslash and n in the title into a real line
            // break.
            var label = buttonTitle.Replace(@"\n", "\n");
            tabOnText.text  = label;
            tabOffText.text = label;

            tabOnImage.sprite = inTabOnSprit;
            tabOffImage.sprite = inTabOffSprit;
            
            // タブ名が6文字以上の場合は、文字を小さくする
            foreach (var labelPart in label.Split('\n'))
            {
                // Any single line of six or more characters shrinks both texts to 16: "ABCDEF"
                // shrinks, while "ABC" and "DEF" on two lines do not.
                if (labelPart.Length >= 6)
                {
                    tabOnText.fontSize  = ReducedFontSize;
                    tabOffText.fontSize = ReducedFontSize;
                    break;
                }
            }

            tabOnButton.OnClick(_ =>
                {
                    OnTabOnButtonClick?.Invoke(_tabIndex);
                });

            tabOffButton.OnClick(_ =>
                {
                    // Clicking ends the hover state and snaps the image to the hover position at
                    // once, so a running enter animation stops on its next frame.
                    _isMouseHover = false;
                    tabOffButton.image.GetComponent<RectTransform>().localPosition = TabMoveToPosition;
                    OnTabOffButtonClick?.Invoke(_tabIndex);
                });

            // tabOff ボタン群のホバー処理
            tabOffButton.OnPointerEnterAsObservable()
                .SelectMany(_ => ButtonMoveTo(TabMoveToPosition.x, 0.3f, true))
                .Subscribe(_ => { }).AddTo(this);

            // SelectMany runs ButtonMoveTo as a coroutine for each pointer event, the empty
            // Subscribe starts it, and AddTo ends the stream when this object is destroyed.
            tabOffButton.OnPointerExitAsObservable()
                .SelectMany(_ => ButtonMoveTo(TabInitialPosition.x, 0.3f, false))
                .Subscribe(_ => { }).AddTo(this);
        }

        /// <summary>
        /// Read by TabMenuPanel to get the tab height used for vertical spacing.
        /// </summary>
        public RectTransform GetTabOffButtonRect()
        {
            return tabOffButton.image.GetComponent<RectTransform>();
        }
        
        /// <summary>
        /// 出たり消えたり....
        /// </summary>
        /// <param name="isActive">アクティブフラグ</param>
        public void Activate( bool isActive )
        {
            // ボタンの活性、非活性
            tabOnButton.gameObject.SetActive( isActive );
            // Exactly one of the two buttons is visible after each call.
            tabOffButton.gameObject.SetActive( !isActive );

            //見栄えよく非アクティブタブは初期位置に移動
            if (!isActive)
            {
                // The off button goes back to x 30 keeping y and z, which undoes any hover offset
                // left from before.
                var localPosition = tabOffButton.transform.localPosition;
                tabOffButton.transform.localPosition = new Vector3(TabInitialPosition.x, localPosition.y,localPosition.z);
            }
        }
        
        /// <summary>
        /// 新着表示アイコンの表示/非表示
        /// </summary>
        /// <param name="show">表示するかどうか</param>
        public void ShowNewIcon(bool show)
        {
            newIcon.SetActive(show);
        }
        
        /// <summary>
        /// キャンペーン表示アイコンの表示/非表示
        /// </summary>
        /// <param name="show">表示するかどうか</param>
        public void ShowCampaignIcon(bool show)
        {
            campaignIcon.SetActive(show);
        }

        /// <summary>
        /// 通知バッジの表示/非表示
        /// </summary>
        /// <param name="show">表示するかどうか</param>
        public void ShowNoticeIcon(bool show)
        {
            // Both badge objects follow the same flag.
            noticeIcon0.SetActive(show);
            noticeIcon1.SetActive(show);
        }
        
        //-----------------------------------------------------
        // アニメーション
        //-----------------------------------------------------
        /// <summary>
        /// ボタンの位置を移動.
        /// </summary>
        private System.Collections.IEnumerator ButtonMoveTo(float nextX, float inTime, bool isHover)
        {
            // Moves the off button's x toward nextX over inTime, adding TimeNode.UI.Delta to t
            // each frame.
            var rect = tabOffButton.GetComponent<RectTransform>();
            var isInterrupted = false;

            // Setting the direction here makes any running ButtonMoveTo of the opposite direction
            // stop on its next frame.
            _isMouseHover = isHover;

            Vector2 to = new Vector2(nextX ,rect.localPosition.y);
            for (float t = 0; t < inTime; t += TimeNode.UI.Delta)
            {
                if (isHover == _isMouseHover)
                {
                    // Each frame lerps from the current position rather than the start, so motion
                    // eases out: with inTime 0.3 and steps of 0.1 the first frame moves nothing,
                    // the second covers a third of the gap and the third two thirds of what is
                    // left.
                    SetCurve(rect, to, t / inTime);
                }
                else
                {
                    //アニメーション中にポインタが出た場合
                    isInterrupted = true;
                    break;
                }

                yield return null;
            }

            if (!isInterrupted)
            {
                // Only an uninterrupted run lands exactly on the target.
                SetCurve(rect, to, 1f);
            }
        }

        private void SetCurve(RectTransform rect, Vector2 to, float t)
        {
            var from = rect.localPosition;
            // The result is a Vector2, so localPosition's z becomes 0.
            rect.localPosition = Vector2.Lerp(from, to, t);
        }
    }
}
