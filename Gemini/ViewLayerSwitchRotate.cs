/*
 * Turns the layer about its z axis between a recorded angle and that angle minus angleDelta
 * degrees, optionally fading too. Initialize records the angle and turns the layer to its hidden
 * angle, and show and hide animate between the two.
 */
using System;
using UniRx;
using UnityEngine;

namespace Gemini {
    /// <summary>
    /// UIレイヤーの表示/非表示切り替えパーツ（回転）
    /// </summary>
    public class ViewLayerSwitchRotate : ViewLayerSwitch {
        /// <summary>
        /// 初期角度
        /// </summary>
        float angleOrigin;
        /// <summary>
        /// 回転量
        /// </summary>
        [SerializeField]
        float angleDelta;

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

            // eulerAngles reports 0 to 360 degrees, so a layer tilted by -30 degrees records 330.
            angleOrigin = Rect.localRotation.eulerAngles.z;

            if(!IsVisible) {
                // Multiplying by the extra rotation turns the layer by -angleDelta from where it
                // is, e.g. 0 and 90 give -90 degrees.
                Rect.localRotation = Rect.localRotation * Quaternion.Euler(0, 0, -angleDelta);
            }

        }

        protected override IObservable<Unit> MakeShowObservable() {

            var ret = Observable.FromCoroutine(_ => Rect.MoveAngleTo(angleOrigin * Mathf.Deg2Rad, easingCurve, Time, TimeNode.UI));
            if(fade) {
                ret = Observable.WhenAll(ret, this.MakeFade(1));
            }
            return delay <= 0 ? ret : Observable.Timer(System.TimeSpan.FromSeconds(delay)).SelectMany(ret);
        }
        protected override IObservable<Unit> MakeHideObservable() {
            // Angles are kept in degrees and converted to radians only for MoveAngleTo: with
            // angleOrigin 0 and angleDelta 90, hide targets -π/2 and show targets 0.
            var ret = Observable.FromCoroutine(_ => Rect.MoveAngleTo((angleOrigin - angleDelta) * Mathf.Deg2Rad, easingCurve, Time, TimeNode.UI));
            if(fade) {
                ret = Observable.WhenAll(ret, this.MakeFade(0));
            }
            return delay <= 0 ? ret : Observable.Timer(System.TimeSpan.FromSeconds(delay)).SelectMany(ret);
        }
    }
}
