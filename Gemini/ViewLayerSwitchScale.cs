/*
 * Scales the layer between a recorded scale and hideScale, optionally fading too. Initialize
 * records the current local scale as the shown scale and applies hideScale to a hidden layer. Show
 * and hide then animate between the two.
 */
using System;
using UniRx;
using UnityEngine;

namespace Gemini {
    /// <summary>
    /// UIレイヤーの表示/非表示切り替えパーツ（スケール変更）
    /// </summary>
    public class ViewLayerSwitchScale : ViewLayerSwitch {
        /// <summary>
        /// 表示状態スケール
        /// </summary>
        Vector2 showScale;
        /// <summary>
        /// 非表示状態スケール
        /// </summary>
        [SerializeField]
        Vector2 hideScale;

        /// <summary>
        /// フェードもするか
        /// </summary>
        [SerializeField]
        bool fade = false;

        public override void Initialize() {
            base.Initialize();
            if(!fade) {
                // The first Group access set alpha to 0; without fading it is restored here.
                Group.alpha = 1;
            }

            // Captured on each Initialize, so the layer must be at its shown scale at that moment.
            this.showScale = Rect.localScale;
            if(!IsVisible) {
                // hideScale is serialized and defaults to zero, so an unset field shrinks the
                // layer to nothing while hidden.
                Rect.localScale = this.hideScale;
            }
        }

        protected override IObservable<Unit> MakeShowObservable() {
            // For example, with showScale (1, 1) and hideScale (0.5, 0.5), showing grows the layer
            // to twice its hidden size.
            var ret = Observable.FromCoroutine(_ => Rect.MoveScaleTo(this.showScale, easingCurve, Time, TimeNode.UI));
            if(fade) {
                ret = Observable.WhenAll(ret, this.MakeFade(1));
            }
            return delay <= 0 ? ret : Observable.Timer(System.TimeSpan.FromSeconds(delay)).SelectMany(ret);
        }
        protected override IObservable<Unit> MakeHideObservable() {
            var ret = Observable.FromCoroutine(_ => Rect.MoveScaleTo(this.hideScale, easingCurve, Time, TimeNode.UI));
            if(fade) {
                ret = Observable.WhenAll(ret, this.MakeFade(0));
            }
            return delay <= 0 ? ret : Observable.Timer(System.TimeSpan.FromSeconds(delay)).SelectMany(ret);
        }
    }
}
