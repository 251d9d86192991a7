using System;
using UniRx;
using UnityEngine;

namespace Gemini {
    /// <summary>
    /// UIレイヤーの表示/非表示切り替えパーツ（フェード）
    /// </summary>
    public class ViewLayerSwitch : ViewLayerSwitchBase {
        /// <summary>
        /// フェード時間
        /// </summary>
        [SerializeField]
        float time = 0;
        public float Time {
            get { return time; }
            set { time = value; }
        }

        /// <summary>
        /// フェード遅延時間
        /// </summary>
        [SerializeField]
        protected float delay = 0;

        /// <summary>
        /// フェード・イージング
        /// </summary>
        [SerializeField]
        protected CurveUtil.Easing easing;

        /// <summary>
        /// 表示・非表示動作イージング
        /// </summary>
        protected CurveUtil.Curve<float> easingCurve;
        public override void Initialize() {
            base.Initialize();
            easingCurve = CurveUtil.MakeEasing(easing);
        }

        protected IObservable<Unit> MakeFade(float to) {
            // The curve is built at Initialize (here, once, for a layer never initialized), so
            // changing easing afterwards has no effect until the next Initialize.
            if(easingCurve == null) {
                easingCurve = CurveUtil.MakeEasing(easing);
            }
            return Observable.FromCoroutine(_ => Group.FadeTo(to, easingCurve, time, TimeNode.UI));
        }

        /* override */
        protected override IObservable<Unit> MakeShowObservable() {
            var ret = MakeFade(1);
            // A positive delay waits before starting the fade; zero or less starts at once.
            return delay <= 0 ? ret : Observable.Timer(System.TimeSpan.FromSeconds(delay)).SelectMany(ret);
        }
        protected override IObservable<Unit> MakeHideObservable() {
            var ret = MakeFade(0);
            return delay <= 0 ? ret : Observable.Timer(System.TimeSpan.FromSeconds(delay)).SelectMany(ret);
        }
    }
}
