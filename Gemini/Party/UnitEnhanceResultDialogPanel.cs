/*
 * Sets up the enhancement result panel and holds its serialized references and shared state, while
 * the eventhandler half of the class runs the animation. Deploy binds the level-up voice stream,
 * resizes parts of the layout on wide screens and blanks every text. It also makes the close
 * button and the full-screen frame jump to the final result during the animation.
 * _playLevelupVoice links the two halves: the animation pushes a unit id on each level-up, and
 * only the first id plays a voice.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Gemini.Resource.Sound;
using Gemini.Voice;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.ViewModel.Resource;
using GeServerAgent.Utility;

namespace Gemini.Party
{
    /// <summary>
    /// 育成結果告知パネル
    /// </summary>
    public partial class UnitEnhanceResultDialogPanel : DialogPanelBase<UnitEnhanceResultDialog, UnitEnhanceResultDialog.ShowParameter>
    {
        /// <summary>
        /// Lvが1上がる(ボーナス込み)時間
        /// </summary>
        public const float levelUpSeconds = 0.2f;

        /// <summary>
        /// Receives a unit id at each animated level-up. BindPlayVoice lets only the first value
        /// through, so a multi-level result plays one voice.
        /// </summary>
        Subject<long> _playLevelupVoice = new Subject<long>();

        /// <summary>
        /// フレームを使用するか
        /// </summary>
        public override bool UseDialogFrame
        {
            get { return true; }
        }

        /// <summary>
        /// 成長のボイス再生　一回しかならない場合もあるので各キャラ最初に再生されるのだけ再生
        /// </summary>
        void BindPlayVoice()
        {
            // First completes after one id, and AddTo drops the subscription when this component
            // is destroyed.
            _playLevelupVoice.First().Subscribe(async unitId =>
            {
                try
                {
                    AudioClip clip = await VoiceSetting.CreateInstance($"{unitId}", VoiceType.UnitApparelGrowUp).Preload();
                    if (clip != null)
                    {
                        // Waits for the jingle that Show starts to finish, so the voice does not
                        // overlap it.
                        await new WaitWhile(() => SingletonMonoBehaviour<AudioManager>.Instance.IsPlayingJingle);

                        // Unity's overloaded null check fails once the panel has been destroyed
                        // during the waits, so no voice starts for a panel that no longer exists.
                        if (this != null && gameObject != null)
                        {
                            var controller = SingletonMonoBehaviour<VoiceManager>.Instance.MakeVoiceController(clip);
                            controller.Loop = false;
                            controller.Play();

                            // Keeps the controller until the panel is destroyed and then stops it,
                            // tying the voice to the panel's lifetime rather than to the clip's
                            // end.
                            await new WaitWhile(() => this != null && gameObject != null);

                            controller.Stop();

                            clip = null;
                            controller = null;
                        }
                    }
                    else
                    {
                        GeLogger.Error($"VoiceClip is null. VoiceName => {VoiceType.UnitApparelGrowUp.GetVoiceIdName(unitId.ToString())}");
                    }
                }
                catch (Exception e)
                {
                    SingletonMonoBehaviour<VoiceManager>.Instance.StopVoice();
                    GeLogger.Warning($"[UnitEnhanceResultDialogPanel] Exception : {e}");
                }
            }).AddTo(this);
        }

        /// <summary>
        /// パネルの構築
        /// </summary>
        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            BindPlayVoice();
            
            // タイトルなど表示しない
            Title = string.Empty;

            // 横長の場合は派生要素をちょっと下げて、高さを上げる
            if(ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                var rect = Mask.GetComponent<RectTransform>();
                rect.anchoredPosition = new UnityEngine.Vector2(0.0f, -2.0f);
                rect.sizeDelta = new UnityEngine.Vector2(732.76f, 563.0f);

                closeButton.GetComponent<RectTransform>().anchoredPosition = new UnityEngine.Vector2(4f, -255);

                this.GetComponent<RectTransform>().sizeDelta = new UnityEngine.Vector2(768.4f, 595.3f);
            }

            closeButton.OnClick(_ =>
            {
                // アニメーション中なら完了させる
                if(isAnimating)
                {
                    ShowFinalResult(_param.EnhanceResult.after, _param.EnhanceResult.before.Level);
                }

                _parentDialog.Hide();
            });

            // A tap on the covering frame skips to the end, and ShowFinalResult then deactivates
            // the frame.
            frame.OnClick(_ =>
            {
                // アニメーション中なら完了させる
                if(isAnimating)
                {
                    ShowFinalResult(_param.EnhanceResult.after, _param.EnhanceResult.before.Level);
                }
            }) ;

            // Zero offsets make the gauge fill match its anchor rectangle exactly.
            var visibleObjectRectTransform = fill.GetComponent<RectTransform>();
            visibleObjectRectTransform.offsetMin = new UnityEngine.Vector2(0, 0);
            visibleObjectRectTransform.offsetMax = new UnityEngine.Vector2(0, 0);

            // Blanked so nothing stale shows before Show fills in the values.
            expValue.text = "";
            lvValue.text = "";
            afterLvValue.text = "";
            nextExpValue.text = "";
            oldHpValue.text = "";
            newHpValue.text = "";
            oldAttackValue.text = "";
            newAttackValue.text = "";
            oldDefenseValue.text = "";
            newDefenseValue.text = "";
            oldActivityValue.text = "";
            newActivityValue.text = "";
            burstMedalLvValue.text = "";
            slotValue.text = "";
            characterName.text = "";

            return Task.CompletedTask;
        }

        //-- inspector --//
        [SerializeField]
        Button frame;                       // 全体を覆うように配置して、アニメーション中に画面をタッチした場合はアニメーションを終結させるのに使用
        [SerializeField]
        GameObject greatSuccessObject;      // 素材が利く
        [SerializeField]
        GameObject successObject;           // 素材が普通に利く
        [SerializeField]
        Image charaImage;                   // 合成対象ユニットのstand画像
        [SerializeField]
        Text expValue;                      // 現在の経験値
        [SerializeField]
        GameObject nextExpLabel;            // 次のレベルまで表示テキスト
        [SerializeField]
        Text lvValue;                       // 現在レベル
        [SerializeField]
        Text afterLvValue;                  // 上がるかもな後のレベル
        [SerializeField]
        Slider expSlider;                   // ＥＸＰメーター
        [SerializeField]
        Text nextExpValue;                  // 次レベルまでの必要経験値
        [SerializeField]
        Text oldHpValue;                    // 合成前ＨＰ
        [SerializeField]
        Text newHpValue;                    // 合成後ＨＰ
        [SerializeField]
        Text oldAttackValue;                // 合成前攻撃力
        [SerializeField]
        Text newAttackValue;                // 合成後攻撃力
        [SerializeField]
        Text oldDefenseValue;               // 合成前防御力
        [SerializeField]
        Text newDefenseValue;               // 合成後防御力
        [SerializeField]
        Text oldActivityValue;              // 合成前能動性
        [SerializeField]
        Text newActivityValue;              // 合成後能動性
        [SerializeField]
        Text burstMedalLvValue;             // バーストメダルのレベル
        [SerializeField]
        Text slotValue;                     // スロット数
        [SerializeField]
        Button closeButton;                 // 閉じるボタン
        [SerializeField]
        Text characterName;                 // 名前テキスト
        [SerializeField]
        GameObject fill;                    // ゲージのMask対象
        [SerializeField]
        GameObject Mask;                    // 素材が利くの演出の抜けタイミングで使用するMask
        [SerializeField]
        Animator levelUpAnimation;          // Lvup演出のアニメーター
        [SerializeField]
        GameObject commonLvUp;              // "CommonLvUp.prefab"のオブジェクト

        //-- non-serialized field --//
        private CompositeDisposable disposables;
        /// <summary>
        /// Set when Show starts the sequence and cleared by ShowFinalResult; the animation loops
        /// check it so they can stop early.
        /// </summary>
        private bool isAnimating;
        /// <summary>
        /// Kept so the button handlers can reach the before and after units when they skip to the
        /// final result.
        /// </summary>
        private UnitEnhanceResultDialog.ShowParameter _param;

        /// <summary>
        /// パネルの解体
        /// </summary>
        protected override void OnPanelUndeploy()
        {
        }
    }
}
