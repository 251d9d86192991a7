/*
 * Slides the layer between a recorded position and that position minus moveDelta, optionally
 * fading at the same time. Initialize records the current anchoredPosition as the shown position
 * and parks the layer at the offset. Show and hide then move between those two points with the
 * inherited easing, time and delay.
 */
using System;
using UniRx;
using UnityEngine;

namespace Gemini {
    /// <summary>
    /// UIレイヤーの表示/非表示切り替えパーツ（移動）
    /// </summary>
    public class ViewLayerSwitchMove : ViewLayerSwitch {
        /// <summary>
        /// 移動量
        /// </summary>
        [SerializeField]
        Vector2 moveDelta = default;

        /// <summary>
        /// フェードもするか
        /// </summary>
        [SerializeField]
        bool fade = false;

        /// <summary>
        /// 表示時の位置
        /// </summary>
        Vector2 origin;

        public override void Initialize() {
            base.Initialize();
            if (!this.fade) {
                // The first Group access sets alpha to 0, so without fading it is raised to 1
                // here, or the layer would stay invisible.
                Group.alpha = 1;
            }
            // Read on each Initialize, so the layer must sit at its shown position when Initialize
            // runs; an offset position would become the new origin.
            this.origin = Rect.anchoredPosition;

            // 最後の状態を保持したいとき（戻る）用
            if (!this.IsVisible) {
                // For example, origin (0, 0) and moveDelta (0, 100) park the layer at (0, -100),
                // and showing slides it up by 100.
                Rect.anchoredPosition = this.origin - this.moveDelta;
            }
        }

        protected override IObservable<Unit> MakeShowObservable() {
            // 表示時は表示位置に移動する
            var ret = Observable.FromCoroutine(_ => Rect.MoveTo(this.origin, easingCurve, Time, TimeNode.UI));
            if(fade) {
                // WhenAll finishes only after both the move and the fade have finished.
                ret = Observable.WhenAll(ret, this.MakeFade(1));
            }
            // With a positive delay, the timer fires once and SelectMany then starts the
            // transition.
            return delay <= 0 ? ret : Observable.Timer(System.TimeSpan.FromSeconds(delay)).SelectMany(ret);
        }
        protected override IObservable<Unit> MakeHideObservable() {
            // 非表示時は表示位置から移動量を引いた位置に移動する
            var ret = Observable.FromCoroutine(_ => Rect.MoveTo(this.origin - this.moveDelta, easingCurve, Time, TimeNode.UI));
            if(fade) {
                ret = Observable.WhenAll(ret, this.MakeFade(0));
            }
            return delay <= 0 ? ret : Observable.Timer(System.TimeSpan.FromSeconds(delay)).SelectMany(ret);
        }
    }
}
