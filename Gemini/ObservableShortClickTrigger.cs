/*
 * Fires when the left pointer button is pressed and released quickly, without moving, on an
 * interactable button. Pointer down sets a deadline IntervalSecond ahead. Pointer up emits the
 * event data only if it comes before the deadline and within clickJudgeDistance of the press
 * point. The extension attaches or reuses the component and stores the button and interval it
 * checks.
 */
using System;
using GeServerAgent.Utility;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// ボタンを短時間押すとトリガーが発動する
    /// 設定秒数よりも長押ししていると発動しない
    /// </summary>
    public class ObservableShortClickTrigger : ObservableTriggerBase, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// Largest distance, in screen units, between press and release positions that still counts
        /// as a click.
        /// </summary>
        private const float clickJudgeDistance = 3f;

        /// <summary>
        /// インターバルの大きさ
        /// </summary>
        public float IntervalSecond = 1.0f;

        private Subject<PointerEventData> onShortClick;
        private float? raiseTime = null;
        private Button button;

        private bool IsTargetPointer(PointerEventData ev)
        {
            // Other buttons are ignored entirely, so they neither start nor cancel a click.
            return ev.button == PointerEventData.InputButton.Left;
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            if (!IsTargetPointer(eventData)) return;
            // Example: IntervalSecond 1 and a press at 10.0 set the deadline to 11.0. A release at
            // 10.4 within 3 units fires; a release at 11.2 does not.
            this.raiseTime = Time.realtimeSinceStartup + this.IntervalSecond;
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            if (!IsTargetPointer(eventData)) return;

            if (raiseTime != null)
            {
                if (raiseTime > Time.realtimeSinceStartup && Vector2.Distance(eventData.pressPosition, eventData.position) < clickJudgeDistance && onShortClick != null)
                {
                    if (button.interactable)
                    {
                        onShortClick.OnNext(eventData);
                    }
                }
            }

            // Cleared on every left release, so each press is judged once.
            this.raiseTime = null;
        }

        public IObservable<PointerEventData> OnShortClickAsObservable(Button button, float IntervalSecond)
        {
            this.button = button;
            // Overwrites the interval for every subscriber of the shared subject.
            this.IntervalSecond = IntervalSecond;
            return onShortClick ?? (onShortClick = new Subject<PointerEventData>());
        }

        protected override void RaiseOnCompletedOnDestroy()
        {
            if (onShortClick != null)
            {
                onShortClick.OnCompleted();
            }
        }
    }

    public static class ObservableShortClickExtensions
    {
        public static IObservable<PointerEventData> OnShortClickAsObservable(this Button button, float IntervalSecond)
        {
            if (button == null)
            {
                GeLogger.Error("Button is null!");
                return Observable.Empty<PointerEventData>();
            }

            return button.gameObject.GetOrAddComponent<ObservableShortClickTrigger>().OnShortClickAsObservable(button, IntervalSecond);
        }
    }
}
