/*
 * Shows how-to-play help. The close button and the dimmer both run the base Close coroutine.
 */
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Gemini
{
    public class ShootingHowToPlayDialog : ShootingDialogBase
    {
        [SerializeField]
        private Button closeButton;
        
        protected override float magnification => CalcScale();

        /// <summary>
        /// On a screen wider than the WebGL reference aspect, returns the screen aspect divided by
        /// the reference aspect; a ratio of 1.25 makes Show open at scale 0.8.
        /// </summary>
        public float CalcScale()
        {
            //9:16以上は拡大しない
            if (ScreenUtil.ScreenIsWiderAspectThan(ScreenUtil.webGLScreenWidth, ScreenUtil.webGLScreenHeight))
            {
                var screenAspect = ScreenUtil.GetScreenAspect();
                var aspect  = ScreenUtil.GetWebGLAspect();
                return screenAspect / aspect;
            }

            return 1f;
        }
        
        public void Initialize(SceneModel model)
        {

            closeButton.OnClick((_) => {
                // FromCoroutine only starts the coroutine once it is subscribed, so an empty
                // subscriber is attached.
                Observable.FromCoroutine((CancellationToken __) => Close(model))
                    .Subscribe(__ => { });
            });

            DimmerButton.OnClick((_) => {
                Observable.FromCoroutine((CancellationToken __) => Close(model))
                    .Subscribe(__ => { });
            });
        }
    }
}
