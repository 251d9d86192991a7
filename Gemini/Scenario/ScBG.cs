/*
 * Scenario command that shows a background sprite, sizes and places it for its kind, and
 * cross-fades from the previous background. Preload caches the sprite through commandLoader and
 * records the cache key that OnDead later releases. On the next update, OnStart takes the sprite
 * from that cache or loads it, moves the old front texture to the back of the cross-fade material
 * and resizes the image. OnExecute then starts FadeAnimation once, which steps the cross value
 * from 1 down to 0, and OnFinish forces that value to 0. The end of loading and a normal end of
 * the fade each call ToNextState, and a missing sprite goes straight to ToNextState.
 */
using System.Collections;
using SCommand = Gemini.ScenarioEditor.ScenarioCommandAttribute;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Scenario;
using Gemini.ScenarioEditor;
using Gemini.Config;
using GeServerAgent.Utility;
using System;
using System.Threading.Tasks;

namespace Gemini.Scenario
{
    /// <summary>
    /// 背景表示
    /// </summary>
    [SCommand(Category = "Background", DisplayName = "Background Image Setting", SimpleDescription = "背景画像の表示設定")]
    public class ScBG : ScenarioCommand, IPreloadable
    {
        /// <summary>
        /// OnStart applies this filter before the image load begins.
        /// </summary>
        [SerializeField, ListAsEnum(typeof(ScenarioFilterEffectType)), Tooltip("フィルター名(略 : 可)")]
        private string filterName = "";

        /// <summary>
        /// 背景のアドレッサブル名
        /// </summary>
        [Tooltip("背景リソースパス(略：不可)")]
        [SerializeField]
        private string bgName;               // 背景リソースパス

        /// <summary>
        /// 画像がフェードインする時間
        /// </summary>
        [Tooltip("フェードイン時間:ミリ秒(略：可)")]
        [SerializeField]
        private float fadeTime;              // フェードイン時間

        /// <summary>
        /// 旧背景を表示しない
        /// </summary>
        private bool isCrossFade;            // 旧背景を表示しない

        /// <summary>
        /// ポジションを初期位置にするかどうか
        /// </summary>
        [Tooltip("ポジションリセット(略:可)")]
        [SerializeField]
        private bool positionReset;

        /// <summary>
        /// Subscription of the fade coroutine. While it is non-null, OnExecute does not start a
        /// second fade.
        /// </summary>
        private IDisposable stream;

        /// <summary>
        /// R18背景かどうか
        /// </summary>
        private bool isR18;

        /// <summary>
        /// 背景ロード処理のストリーム
        /// </summary>
        private IDisposable loadStream;

        /// <summary>
        /// キャッシュ用アセット名
        /// </summary>
        private string _assetNamePath = "";

        public ScBG() { }
        /// <summary>
        /// isPosReset turns on position reset only for the exact text reset.
        /// </summary>
        public ScBG(string inBGName, float inFadeTime, bool inCrossFade, string isPosReset)
        {
            this.fadeTime = inFadeTime;                // フェードイン時間
            this.isCrossFade = inCrossFade;            // 旧背景を表示しない
            this.bgName = inBGName;                    // 背景リソースパス
            this.positionReset = isPosReset == "reset";// ポジションリセットするかどうか
        }

        /// <summary>
        /// 背景画像のプリロード
        /// </summary>
        public async Task Preload()
        {
            // isR18 chooses which setting class resolves bgName. OnStart makes the same choice, so
            // the cache key stored here matches the one OnStart looks up.
            if (isR18)
            {
                await Preload(UnitR18BackgroundSetting.CreateInstance(bgName));
            }
            else
            {
                await Preload(BackgroundImageSetting.CreateInstance(bgName));
            }
        }

        private async Task Preload(ImageSettingBase imageSettingBase)
        {
            // Stored so that OnDead can find the same cache entry and call SudCount on it.
            _assetNamePath = imageSettingBase.GetAssetNamePath();
            // PreloadData is passed in as the callback that loads the image with Load(false).
            await commandLoader.PreloadCacheData(_assetNamePath, false, () => PreloadData(imageSettingBase));
        }

        private async Task<object> PreloadData(ImageSettingBase imageSettingBase)
        {
            return await imageSettingBase.Load(false);
        }

        public override void OnStart(ScenarioMainModel model)
        {
            // loadStreamが存在している場合、もうすでに背景のロードは行われているので処理を行わない
            if (loadStream != null)
                return;

            // フィルターをかける
            var filterUtil = new FilterEffectMode(model);
            filterUtil.SwitchFilter(filterName);

#pragma warning disable CS4014
            // 次のフレームで一度だけ背景を読み込むストリーム
            loadStream = Observable.EveryUpdate().Take(1).Subscribe(async _ =>
              {
                  Sprite sourceimg = null;
                  var bgImageName = this.bgName;
                  if (isR18)
                  {
                      var r18Setting = UnitR18BackgroundSetting.CreateInstance(bgImageName);
                      var isCache = commandLoader.GetCacheData(r18Setting.GetAssetNamePath(), false);
                      // There are three outcomes. A cached entry with a sprite is used directly.
                      // No entry at all triggers Load(true). An entry without a sprite leaves
                      // sourceimg null and falls into the warning below.
                      if (isCache != null && isCache.Data != null && isCache.Data.SpriteData != null)
                      {
                          sourceimg = isCache.Data.SpriteData;
                      }
                      if (isCache == null)
                      {
                          sourceimg = await r18Setting.Load(true);
                      }
                      // nullの場合中断
                      if (sourceimg == null)
                      {
                          GeLogger.Warning("ScenarioCommand :" + (isR18 ? "[r18]" : "") + "[image] Sprite not found. ImageName => " + bgImageName);
                          ToNextState();
                          return;
                      }

                  }
                  else
                  {
                      // Same cache-or-load sequence as the R18 branch, using
                      // BackgroundImageSetting instead.
                      var setting = BackgroundImageSetting.CreateInstance(bgName);
                      var isCache = commandLoader.GetCacheData(setting.GetAssetNamePath(), false);
                      if (isCache != null && isCache.Data != null && isCache.Data.SpriteData != null)
                      {
                          sourceimg = isCache.Data.SpriteData;
                      }
                      if (isCache == null)
                      {
                          sourceimg = await setting.Load(true);
                      }
                      // nullの場合中断
                      if (sourceimg == null)
                      {
                          GeLogger.Warning("ScenarioCommand :" + (isR18 ? "[r18]" : "") + "[image] Sprite not found. ImageName => " + bgImageName);
                          ToNextState();
                          return;
                      }
                  }

                  // After these three calls the back texture holds the previous background and the
                  // front texture holds the new one, with the cross value at 1. FadeAnimation
                  // later lowers that value to 0.
                  var crossFadeMat = model.ScenarioMainBackGroundPanel.CrossFadeMaterial;
                  // 背景を旧背景として扱う
                  crossFadeMat.SetBackTexture(crossFadeMat.GetFrontTexture());
                  // クロスフェードのアルファを0にして旧背景が見えないようにする
                  crossFadeMat.SetCrossValue(1);
                  // 今回セットされる背景を
                  crossFadeMat.SetFrontTexture(sourceimg.texture);


                  var bgImage = model.ScenarioMainBackGroundPanel.BackgroundImage;
                  bgImage.sprite = sourceimg;
                  model.ScenarioMainBackGroundPanel.SetBackgroundMaskAlpha(0);
                  var rt = bgImage.rectTransform;
                  // キャンバスのスケールに合わせて画像のサイズを合わせる
                  var scale = 1.0f * sourceimg.texture.width / 1280;
                  var rect = rt.rect;
                  var width = rect.width * scale;
                  var height = rect.height * scale;
                  rect.width = width;
                  rect.height = height;

                  // 位置をリセットする場合は初期位置にリセットする
                  if (positionReset)
                  {
                      rt.localScale = Vector3.one;
                      rt.pivot = ScenarioBackgroundPivotType.Center.GetPivot();
                      model.ScenarioMainBackGroundPanel.SetBackgroundPanelPivot(ScenarioBackgroundPivotType.Center);
                      rt.localPosition = Vector3.zero;
                      rt.anchoredPosition = new Vector2(0.0f, 0.0f);
                  }

                  var imageResizer = new BackgroundImageResizer();
                  imageResizer.SetImage(bgImage);

                  if (isR18)
                  {
                      // NOTE : 縦横比が画面と同じかそれよりも横の場合は、上部中央に寄せる
                      imageResizer.SetResizeType(BackgroundImageResizeType.FitWidth).Resize();
                      rt.pivot = ScenarioBackgroundPivotType.Top.GetPivot();
                      model.ScenarioMainBackGroundPanel.SetBackgroundPanelPivot(ScenarioBackgroundPivotType.Top);
                      var size = rt.sizeDelta;
                      // Example: after FitWidth the size is 2000 by 1500 and the canvas is 750
                      // high. The ratio is 2, so sizeDelta becomes 1000 by 750, exactly the canvas
                      // height.
                      if (BackgroundImageResizeTypeEx.IsScreenAspectWide())
                      {
                          // NOTE : 画面が縦幅が短く、横幅が広い時にも大きくなるので、Balanceが出てしまう問題を解消するために、縦幅から補正値を割り出してサイズを縮ませる
                          var zohoValue = size.y / (model.ScenarioCanvas.transform as RectTransform).rect.height;
                          rt.sizeDelta = size / zohoValue;
                      }
                      rt.localPosition = new Vector3(0, 0);
                      model.ScenarioMainBackGroundPanel.SetBackgroundMaskAlpha(1);
                  }
                  // NOTE : チュートリアル背景のみ、大きさを維持する必要があるので次のような条件に
                  else if (!bgName.ToLower().Contains("tutorial"))
                  {
                      imageResizer.SetResizeType(BackgroundImageResizeType.FitWidthOrHeight).Resize();
                      rt.pivot = ScenarioBackgroundPivotType.Center.GetPivot();
                      model.ScenarioMainBackGroundPanel.SetBackgroundPanelPivot(ScenarioBackgroundPivotType.Center);
                      rt.localPosition = Vector3.zero;
                      rt.anchoredPosition = new Vector2(0.0f, 0.0f);
                  }
                  else
                  {
                      // NOTE : チュートリアル専用 何もしない
                      imageResizer.SetResizeType(BackgroundImageResizeType.NativeSize).Resize();
                  }

                  // The command advances here, and loadStream is then cleared, so a later OnStart
                  // would load the image again.
                  ToNextState();

                  loadStream?.Dispose();
                  loadStream = null;
              });
#pragma warning restore CS4014
        }

        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            // delta is passed through, but FadeAnimation steps its timer by
            // TimeNode.Scenario.Delta.
            if (stream == null)
            {
                // フェードアニメーションを開始する
                stream = Observable.FromCoroutine((_) => FadeAnimation(model, delta)).Subscribe(_ => { });
            }
        }

        public override void OnFinish(ScenarioMainModel model)
        {
            if (this.stream != null)
            {
                stream.Dispose();
                stream = null;
            }

            // Wherever the fade had reached, the cross value ends at 0, the same end state that
            // FadeAnimation sets.
            model.ScenarioMainBackGroundPanel.CrossFadeMaterial.SetCrossValue(0);
            ToNextState();
        }

        public override void OnDead(ScenarioMainModel model)
        {
            // Releases the cache entry taken by Preload. Nothing happens when no entry exists
            // under that key.
            var cache = commandLoader.GetCacheData(_assetNamePath, false);
            if (cache != null) cache.SudCount();
        }

        private IEnumerator FadeAnimation(ScenarioMainModel model, float delta)
        {
            // A negative fadeTime means one second. Otherwise milliseconds become seconds, so 500
            // gives 0.5, and 0 skips the loop entirely.
            var fadeSeconds = fadeTime < 0 ? 1 : fadeTime / 1000.0f;

            float fromAlpha = 0;
            float toAlpha = 1;

            if (fadeSeconds > 0)
            {
                // Example with 0.5 seconds: at t = 0.25 the alpha is 0.5, so the cross value is
                // also 0.5.
                for (float t = 0; t < fadeSeconds; t += TimeNode.Scenario.Delta)
                {
                    // If the command or the panel is gone, the coroutine stops without setting the
                    // final value or advancing.
                    if (this == null || model == null || model.ScenarioMainBackGroundPanel == null)
                    {
                        yield break;
                    }

                    // スキップ押されていたら処理を止める
                    if (model.IsSkip)
                    {
                        // Skip leaves the loop early but still falls through to the final value
                        // and ToNextState.
                        break;
                    }

                    var alpha = AlphaCurve(fromAlpha, toAlpha, t / fadeSeconds);
                    model.ScenarioMainBackGroundPanel.CrossFadeMaterial.SetCrossValue(1 - alpha);
                    yield return null;
                }
            }
            model.ScenarioMainBackGroundPanel.CrossFadeMaterial.SetCrossValue(0);

            ToNextState();
        }

        private float AlphaCurve(float fromAlpha, float toAlpha, float t)
        {
            // 線形補間(フェードイン)
            return Mathf.Lerp(fromAlpha, toAlpha, t);
        }
    }
}
