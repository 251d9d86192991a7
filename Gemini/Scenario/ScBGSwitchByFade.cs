/*
 * Scenario command that replaces the background while a fade panel covers the screen. OnStart
 * advances the command state, then loads the sprite through ScenarioResourceLoader. When loading
 * completes, it resets the image transform and runs the fade panel's MoveMapFadeCoroutine. That
 * coroutine's first callback swaps textures, resizes the image, applies the optional filter and
 * sets the colour back to white. Its last callback shows the log panel again, disposes both
 * streams and advances once more. OnExecute does nothing, and Dispose releases the same two
 * streams if the command is torn down earlier.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using SCommand = Gemini.ScenarioEditor.ScenarioCommandAttribute;
using GeServerAgent.Utility;
using UniRx;
using Gemini.Scenario;
using Gemini.ScenarioEditor;
using Gemini.Config;


namespace Gemini.Scenario
{
    [SCommand(Category = "Background", DisplayName = "Background Switch by Fade Setting", SimpleDescription = "フェード演出で次の背景に切り替える設定")]
    public class ScBGSwitchByFade : ScenarioCommand, IPreloadable, IDisposable
    {

        [SerializeField, ListAsEnum(typeof(ScenarioFilterEffectType)), Tooltip("背景が切り替わる瞬間のフィルター名(略 : 可)")]
        private string filterName;

        /// <summary>
        /// 背景のアドレッサブル名
        /// </summary>
        [Tooltip("背景リソースパス(略：不可)")]
        [SerializeField]
        private string nextBgImagePath = "";

        /// <summary>
        /// フェードする時間
        /// </summary>
        [Tooltip("フェード全体の時間:ミリ秒(略：可)")]
        [SerializeField]
        private float fadeTime;


        /// <summary>
        /// Subscription of the fade. It also guards against a second load completion starting
        /// another fade.
        /// </summary>
        private IDisposable stream;

        /// <summary>
        /// Filled by the load in OnStart and applied during the fade's swap callback. The fade
        /// starts only after the load's completion callback has run.
        /// </summary>
        private Sprite _sprite;


        private IDisposable _loaderStream;

        public ScBGSwitchByFade() { }
        public ScBGSwitchByFade(string bgImagePath, float fadeTime)
        {
            // fadeTime is kept in seconds, as MoveMapFadeCoroutine receives it, so 1500 ms becomes
            // 1.5.
            this.fadeTime = fadeTime / 1000;
            // An empty path falls back to a fixed default image.
            this.nextBgImagePath = string.IsNullOrEmpty(bgImagePath) ? "bg_00210001.png" : bgImagePath;
        }

        public override void InitializeConstructor()
        {
            // Converts the serialized millisecond value to seconds.
            this.fadeTime = fadeTime / 1000;
        }
        /// <summary>
        /// Stores the loader and returns this same instance. isR18 is not read here.
        /// </summary>
        public override CommandType Instance<CommandType>(CommandLoader command, bool isR18 = false)
        {
            this.commandLoader = command;
            return this as CommandType;
        }

        /// <summary>
        /// 背景画像のプリロード
        /// </summary>
        public async Task Preload()
        {
            await BackgroundImageSetting.CreateInstance(this.nextBgImagePath).Preload();
        }

        public override void OnStart(ScenarioMainModel model)
        {
            // ToNextState is called before the load begins, and again by the fade's end callback.
            ToNextState();

            // While _loaderStream is set, another OnStart does not start a second load. The fade's
            // end callback clears it.
            if (_loaderStream == null)
            {
                _loaderStream = Observable.Return(Unit.Default).Subscribe(async _ =>
                {
                    // ↓↓Loaderのラップシステム

                    // ロード処理開始
                    await new ScenarioResourceLoader(model.ScenarioMainButtonPanel.SwitchRaycastTargetButtonPanels).Load(async () =>
                    {
                        _sprite = await BackgroundImageSetting.CreateInstance(this.nextBgImagePath).Load(true);
                    }, () =>
                    {
                        if (this.stream == null)
                        {
                            var rt = model.ScenarioMainBackGroundPanel.BackgroundImage.rectTransform;
                            rt.localScale = Vector3.one;
                            rt.pivot = Vector2.one * 0.5f;
                            rt.localPosition = Vector3.zero;
                            this.stream = Observable.FromMicroCoroutine(__ => FadeAnimationAndReplaceImage(model, __), frameCountType: FrameCountType.Update).Subscribe(__ => { });
                        }
                    });
                });
            }
        }

        private IEnumerator FadeAnimationAndReplaceImage(ScenarioMainModel model, CancellationToken __)
        {
            return model.ScenarioMainFadePanel.MoveMapFadeCoroutine(model, this.fadeTime, null, () =>
            {
                // The log panel stays hidden from the swap until the end callback turns it back
                // on.
                model.CanVisibleLogPanel = false;
                // KeyArtに切り替え
                var frontTexture = model.ScenarioMainBackGroundPanel.CrossFadeMaterial.GetFrontTexture();
                model.ScenarioMainBackGroundPanel.CrossFadeMaterial.SetBackTexture(frontTexture);
                model.ScenarioMainBackGroundPanel.CrossFadeMaterial.SetFrontTexture(this._sprite.texture);

                var img = model.ScenarioMainBackGroundPanel.BackgroundImage;

                img.sprite = this._sprite;
                model.ScenarioMainBackGroundPanel.SetBackgroundMaskAlpha(0);
                var imageResizer = new BackgroundImageResizer();
                imageResizer.SetImage(img);


                // NOTE : 縦横比を維持して、領域内に収まる範囲で拡大し拡張領域はトリミング
                var rt = img.rectTransform;
                rt.pivot = ScenarioBackgroundPivotType.Center.GetPivot();
                // The centred fit is applied first. When gml is true, it is replaced below by a
                // width fit pinned to the top.
                imageResizer.SetResizeType(BackgroundImageResizeType.FitWidthOrHeight).Resize();
                rt.localPosition = new Vector3(0, 0);
                rt.anchoredPosition = new Vector2(0.0f, 0.0f);
                // NOTE : ストーリーのみ、上部中央へ
                if (this.gml)
                {
                    imageResizer.SetResizeType(BackgroundImageResizeType.FitWidth).Resize();
                    rt.pivot = ScenarioBackgroundPivotType.Top.GetPivot();
                    model.ScenarioMainBackGroundPanel.SetBackgroundPanelPivot(ScenarioBackgroundPivotType.Top);
                    var size = rt.sizeDelta;
                    if (BackgroundImageResizeTypeEx.IsScreenAspectWide())
                    {
                        // NOTE : 画面が縦幅が短く、横幅が広い時にも大きくなるので、Balanceが出てしまう問題を解消するために、縦幅から補正値を割り出してサイズを縮ませる
                        var heightRatio = size.y / (model.ScenarioCanvas.transform as RectTransform).rect.height;
                        rt.sizeDelta = size / heightRatio;
                    }
                    rt.localPosition = new Vector3(0, 0);
                    model.ScenarioMainBackGroundPanel.SetBackgroundMaskAlpha(1);
                }

                // NOTE : フィルター設定
                if (!string.IsNullOrEmpty(this.filterName))
                {
                    var filterUtil = new FilterEffectMode(model);
                    filterUtil.SwitchFilter(this.filterName);
                }

                // The material colour is set back to white after every swap, whatever colour it
                // had before.
                model.ScenarioMainBackGroundPanel.CrossFadeMaterial.SetColor(ScenarioColorType.white.GetColor(), false);
            }, () =>
            {
                model.CanVisibleLogPanel = true;
                if (this.stream != null)
                {
                    stream.Dispose();
                    stream = null;
                }

                if (_loaderStream != null)
                {
                    _loaderStream.Dispose();
                    _loaderStream = null;
                }
                ToNextState();
            });
        }

        public override void OnExecute(ScenarioMainModel model, float delta)
        { }

        /// <summary>
        /// Releases the same two subscriptions as the fade's end callback, for when the command is
        /// disposed before that callback runs.
        /// </summary>
        public void Dispose()
        {
            if (this.stream != null)
            {
                stream.Dispose();
                stream = null;
            }

            if (_loaderStream != null)
            {
                _loaderStream.Dispose();
                _loaderStream = null;
            }
        }
    }
}
