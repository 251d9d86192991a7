/*
 * Reports how long a button is held, capped at a limit, as a stream of seconds. Pointer down
 * stamps the start time. Update fires the cap once it is reached, pointer up fires the elapsed
 * time if the cap was not hit, and leaving the button cancels the hold. The extension adds or
 * reuses one trigger per GameObject; repeat calls overwrite the button and cap but return the same
 * subject.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Gemini
{

    /// <summary>
    /// ボタンの時間長押しをトリガーに使用します。
    /// </summary>
    [DisallowMultipleComponent]
    public class ObservableClickTimerTrigger : ObservableTriggerBase, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        /// <summary>
        /// ボタンのdisabled判定
        /// </summary>
        bool ButtonDisabled
        {
            // Also true before any button is set, so nothing fires until OnClickTimerAsObservable
            // has run.
            get { return !(button != null && button.interactable); }
        }

        private Button button;

        /// <summary>
        /// ボタンを長押しできる限界時間 / sec
        /// </summary>
        private float limitTime;

        public IObservable<float> OnClickTimerAsObservable(Button button, float limitTime)
        {
            this.limitTime = limitTime;
            this.button = button;
            return onClickTimer ?? (onClickTimer = new Subject<float>());
        }

        private Subject<float> onClickTimer;
        private float? raiseTime = null;

        private void Update()
        {
            // While the button is not interactable the hold is paused, not cleared.
            if (ButtonDisabled) return;
            if (raiseTime == null) return;
            // Example: with limitTime 2, a hold started at 10.0 fires 2 on the first frame at or
            // after 12.0. raiseTime is then cleared, so the later release fires nothing.
            if (limitTime <= Time.realtimeSinceStartup - raiseTime)
            {
                if (onClickTimer != null) onClickTimer.OnNext(limitTime);
                raiseTime = null;
            }

        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            if (ButtonDisabled) return;
            raiseTime = Time.realtimeSinceStartup;
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            if (!ButtonDisabled && raiseTime != null)
            {
                if (onClickTimer != null)
                    onClickTimer.OnNext(Mathf.Min(limitTime, Time.realtimeSinceStartup - (float)raiseTime));
            }
            raiseTime = null;
        }

        /// <summary>
        /// マウスカーソルが外れたら長押し判定も外す
        /// </summary>
        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            raiseTime = null;
        }

        protected override void RaiseOnCompletedOnDestroy()
        {
            if (onClickTimer != null)
            {
                onClickTimer.OnCompleted();
            }
        }
    }

    public static class ObservableClickTimerExtensions
    {
        /// <summary>
        /// ボタンの長押し判定を行い、長押し時間をonClickTimerトリガーにて実行します。
        /// </summary>
        public static IObservable<float> OnClickTimerAsObservable(this Button button, float limitTime)
        {
            // A missing button yields an empty stream.
            if (button == null || button.gameObject == null) return Observable.Empty<float>();
            return button.gameObject.GetOrAddComponent<ObservableClickTimerTrigger>().OnClickTimerAsObservable(button, limitTime);
        }
    }
}
