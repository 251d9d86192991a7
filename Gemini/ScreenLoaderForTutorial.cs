/*
 * Shows a loading overlay with a randomly drawn character portrait, a random tip and a progress
 * bar, driven by commands that arrive by method name. Bind subscribes once to the view's tutorial
 * loader stream and calls the named public method on this component through reflection, optionally
 * with one argument. VisibleScreenLoader starts a micro coroutine that shows the overlay only
 * while the main loader object is inactive. After HideScreenLoader, the coroutine waits for the
 * main loader to go inactive, fills the bar, tears itself down and signals _hideScreen. Progress
 * is progressCnt divided by progressMax, fed through SetProgressMax and AddProgressCnt.
 */
using UniRx;

using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using System.Threading.Tasks;

using GeServerAgent.Utility;
using GeServerAgent.Model.Config;
namespace Gemini
{
    /// <summary>
    /// チュートリアル用スクリーンローダー
    /// </summary>
    public class ScreenLoaderForTutorial : MonoBehaviour
    {
        /// <summary>
        /// 立ち絵ビュー
        /// </summary>
        [SerializeField]
        Image standImage;
        /// <summary>
        /// Tipsビュー
        /// </summary>
        [SerializeField]
        Text tipsText;
        /// <summary>
        /// メインスクリーンローダー
        /// </summary>
        [SerializeField]
        GameObject mainScreenLoader;

        /// <summary>
        /// スクリーンローダーレンダリングキャンバス
        /// </summary>
        [SerializeField]
        Canvas screenLoaderCanvas = null;

        /// <summary>
        /// スクリーンローダーエフェクト
        /// </summary>
        [SerializeField]
        GameObject screenLoaderParticle;

        /// <summary>
        /// Sliderビュー
        /// </summary>
        [SerializeField]
        Slider progressSlider;
        /// <summary>
        /// Textビュー
        /// </summary>
        [SerializeField]
        Text progressText;

        /// <summary>
        /// 初期化済みフラグ
        /// </summary>
        bool isInitialized;
        /// <summary>
        /// ロード中フラグ
        /// </summary>
        bool isLoading;

        /// <summary>
        /// ローディングストリーム
        /// </summary>
        IDisposable activeStream;

        /// <summary>
        /// 表示最大数
        /// </summary>
        float progressMax;
        /// <summary>
        /// 現在カウント
        /// </summary>
        float progressCnt;


        /// <summary>
        /// スクリーンローダー非表示Observable
        /// </summary>
        IObservable<Unit> OnHideScreenLoader { get { return _hideScreen; } }
        /// <summary>
        /// Emitted at the end of each loader run in ActiveCoroutine, after the overlay has been
        /// turned off.
        /// </summary>
        Subject<Unit> _hideScreen = new Subject<Unit>();


        public void Bind(SceneModel model)
        {

            // Prevents a second subscription, so only the first model passed to Bind is listened
            // to.
            if (isInitialized)
            {
                return;
            }
            isInitialized = true;

            // スクリーンローダー呼び出し
            model.View.OnInvokeScreenLoaderForTutorial
                   .Subscribe(arg => {
                       if (arg == null)
                       {
                           return;
                       }

                       // GetMethod(string) searches public members only, so the private
                       // SetProgressMax(float) does not compete with the public
                       // SetProgressMax(object) for the name. An unknown name yields null and the
                       // call below is skipped.
                       var method = this.GetType().GetMethod(arg.MethodName);
                       object[] objectList = null;

                       // A null Object invokes the method with no arguments; otherwise the value
                       // becomes its single argument, e.g. an int count for SetProgressMax.
                       if (arg.Object != null)
                       {
                           objectList = new object[] { arg.Object };
                       }

                       // AddTo is chained three times so the same subscription is registered with
                       // this component, the model and the model's view.
                       method?.Invoke(this, objectList);
                   })
                   .AddTo(this)
                   .AddTo(model)
                   .AddTo(model.View);

        }

        /// <summary>
        /// 進捗最大数セット
        /// </summary>
        /// <param name="obj"></param>
        public void SetProgressMax(object obj)
        {
            // Only a boxed int or float is accepted, so 12 becomes 12f, while a double, long or
            // string falls back to 0 and CalcProgress then reports 0%. obj must be non-null
            // because GetType is called on it.
            if(obj.GetType() == typeof(int) || obj.GetType() == typeof(float))
            {
                SetProgressMax(Convert.ToSingle(obj));
            }
            else
            {
                SetProgressMax(0);
            }
        }

        /// <summary>
        /// 進捗最大数を代入
        /// </summary>
        /// <param name="max"></param>
        void SetProgressMax(float max)
        {
            progressMax = max;
        }

        /// <summary>
        /// 現在進行状況 1進めたよ
        /// </summary>
        public void AddProgressCnt()
        {
            // progressMax is left untouched, so each tick is measured against the maximum last
            // set; the count itself is reset only by VisibleScreenLoader.
            progressCnt++;
            this.CalcProgress();
        }

        /// <summary>
        /// 進捗に合うように数値計算
        /// </summary>
        void CalcProgress()
        {
            float value = 0.0f;
            // A zero maximum, including the unset default, keeps the bar at 0 instead of dividing
            // by zero.
            if (progressMax != 0)
            {
                // For example 3 of 4 gives 0.75, and 5 of 4 gives 1.25, which SetProgressValue
                // clamps.
                value = this.progressCnt / progressMax;
            }

            this.SetProgressValue(value);
        }

        /// <summary>
        /// 進捗状況を表示
        /// </summary>
        /// <param name="value"></param>
        void SetProgressValue(float value)
        {
            progressSlider.value = Mathf.Clamp01(value);
            // The slider is clamped to 0..1 and the label to 0..100 after truncation: 0.75 shows
            // 75%, 1/3 shows 33%, and 1.25 shows a full bar with 100%.
            progressText.text = string.Format("{0}%", Mathf.Clamp((int)(value * 100), 0, 100));
        }

        /// <summary>
        /// スクリーンローダー表示
        /// </summary>
        public void VisibleScreenLoader()
        {
            // A run already in progress is not restarted, so repeated calls leave the count and
            // the coroutine alone.
            if (activeStream == null) {
                this.progressCnt = 0;
                this.isLoading = true;

                // A micro coroutine advances only on yield return null, which is the only thing
                // ActiveCoroutine yields; the empty Subscribe is what starts it.
                activeStream = Observable.FromMicroCoroutine(_ => this.ActiveCoroutine()).Subscribe(_ => { });
            }
        }

        /// <summary>
        /// スクリーンローダー表示用
        /// </summary>
        /// <returns></returns>
        IEnumerator ActiveCoroutine() {

            // Refresh is async and not awaited, so the loop starts at once while the portrait may
            // still be loading. ShowScreenLoader re-checks the sprite every frame and reveals the
            // image once it exists.
            this.Refresh();

            while (this.isLoading) {
                // Each frame, the overlay is shown only while the main loader object is inactive,
                // so the two are not displayed together.
                this.ShowScreenLoader(!mainScreenLoader.activeSelf);
                yield return null;
            }

            // After HideScreenLoader, the overlay is kept until the main loader has also gone
            // inactive.
            while (mainScreenLoader.activeSelf) {
                yield return null;
            }

            //「準備が完了するまで」はランダム画面が終了したらゲージは消える希ガス
            this.SetProgressValue(1.0f);

            // Disposes its own subscription and clears the field so the next VisibleScreenLoader
            // can start a fresh run. The lines after it still run within the current step.
            activeStream?.Dispose();
            activeStream = null;

            this.ShowScreenLoader(false);
            this._hideScreen.OnNext(Unit.Default);
        }

        /// <summary>
        /// スクリーンローダー非表示
        /// </summary>
        public void HideScreenLoader() {
            // Only ends the first loop in ActiveCoroutine; the overlay goes away on a later frame,
            // once the main loader is inactive.
            this.isLoading = false;
        }

        void ShowScreenLoader(bool show) {
            // Recomputed on every call, so a portrait that finished loading after Refresh began is
            // shown as soon as it exists.
            standImage.gameObject.SetActive(null != standImage.sprite);
            // Enabled and active states are written only when they differ from the target.
            if (screenLoaderCanvas.enabled != show) {
                screenLoaderCanvas.enabled = show;
            }
            if(screenLoaderParticle.activeSelf != show) {
                screenLoaderParticle.SetActive(show);
            }
        }

        async Task Refresh()
        {
            // One unit id and one tip are drawn per run from the lists in GameConfig.
            var unitId = LotUtil.Draw(GameConfig.Data.LoadingUnitIds);
            var tips = LotUtil.Draw(GameConfig.Data.LoadingTips);

            var setting = UnitStandImageSetting.CreateInstance(unitId);
            // The cached sprite is used when present; otherwise the load is awaited and its result
            // assigned.
            standImage.sprite = setting.GetCachedSprite();
            if (null == standImage.sprite) {
                standImage.sprite = await setting.Load();
            }
            standImage.gameObject.SetActive(null != standImage.sprite);

            // When no tip is drawn, the text from the previous run stays in place.
            if (null != tips) {
                this.tipsText.text = tips.Title + "\n" + tips.Content;
            }
        }




    }

    /// <summary>
    /// スクリーンローダー用のinfo
    /// </summary>
    public class ScreenLoaderForTutorialInfo {
        /// <summary>
        /// コール毎にスクリーンローダーの挙動が変わるケースが出てくるので調整
        /// </summary>
        public string MethodName { get; set; }
        /// <summary>
        /// 値を渡すケースが存在するので
        /// </summary>
        public object Object { get; set; }
    }

}
