/*
 * Runs the home screen's login bonus sequence. When the home model enters InLoginBonus, the layer
 * steps through each entry of the resource list. For each one it animates in the background, a
 * frame or image dialog, the character, the speech line and the reward icons, then shows a reward
 * item dialog and a second speech line before moving to the next entry. A private State value
 * decides what the next button does, and each animation chain is awaited with a lazily created
 * cancellation token that Skip cancels to cut the chain short. After the last entry the page
 * hides, clears and unloads the bonuses, and tells the home model to advance. A reactive flag
 * starts or stops the character voice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.LoginBonus;
using GeServerAgent.Model.Entity.ViewModel.Resource;
using GeServerAgent.Model.Service;
using Gemini.Config;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using Gemini.UI;
using Gemini.UI.Anim;
using static Gemini.UI.Anim.UIAnimationExtensions;
using General;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// ログインボーナスパート
    /// </summary>
    public class HomeLoginBonusLayer : DefaultBinder
    {
        /// <summary>
        /// フロントの背景画像
        /// </summary>
        [SerializeField]
        Image frontBgImage;
        /// <summary>
        /// バックの背景画像
        /// </summary>
        [SerializeField]
        Image backBgImage;
        /// <summary>
        /// 画像にフワッとしたエフェクトを掛けるためのコンポーネント
        /// </summary>
        [SerializeField]
        ImageHaloController bgHaloController;
        /// <summary>
        /// キャラクター
        /// </summary>
        [SerializeField]
        RectTransform characterRoot;
        /// <summary>
        /// キャラクター画像
        /// </summary>
        [SerializeField]
        Image characterImage;
        /// <summary>
        /// キャラクターのセリフ
        /// </summary>
        [SerializeField]
        CanvasGroup talkTextGroup;
        /// <summary>
        /// セリフのテキスト
        /// </summary>
        [SerializeField]
        Text talkText;
        /// <summary>
        /// フレームダイアログ
        /// </summary>
        [SerializeField]
        CanvasGroup dialogGroup;
        /// <summary>
        /// フレーダイアログのルート
        /// </summary>
        [SerializeField]
        RectTransform frameDialogRoot;
        /// <summary>
        /// フレームダイアログの背景
        /// </summary>
        [SerializeField]
        Image dialogBackgroundImage;
        /// <summary>
        /// フレームダイアログの緑背景スプライト
        /// </summary>
        [SerializeField]
        Sprite dialogGreenBackgroundSprite;
        /// <summary>
        /// フレームダイアログの青背景スプライト
        /// </summary>
        [SerializeField]
        Sprite dialogBlueBackgroundSprite;
        /// <summary>
        /// フレームダイアログのタイトル画像
        /// </summary>
        [SerializeField]
        Image dialogTitleImage;
        /// <summary>
        /// ビギナー用アイコンレイアウト
        /// </summary>
        [SerializeField]
        RectTransform beginnerIconLayout;
        /// <summary>
        /// ビギナー用の大きなアイコン
        /// </summary>
        [SerializeField]
        HomeLoginBonusIcon beginnerBigIcon;
        /// <summary>
        /// 通常用アイコンレイアウト
        /// </summary>
        [SerializeField]
        RectTransform normalIconLayout;
        /// <summary>
        /// イメージダイアログルート
        /// </summary>
        [SerializeField]
        RectTransform imageDialogRoot;
        /// <summary>
        /// タイトル画像
        /// </summary>
        [SerializeField]
        Image imageDialogTitleImage;
        /// <summary>
        /// 説明画像
        /// </summary>
        [SerializeField]
        Image imageDialogImage;
        /// <summary>
        /// イメージダイアログ用アイコンレイアウト
        /// </summary>
        [SerializeField]
        RectTransform imageDialogIconLayout;
        /// <summary>
        /// アイコンのプレハブ
        /// </summary>
        [SerializeField]
        HomeLoginBonusIcon iconPrefab;
        /// <summary>
        /// 次へボタン
        /// </summary>
        [SerializeField]
        Button nextButton;
        /// <summary>
        /// スキップボタン
        /// </summary>
        [SerializeField]
        Button skipButton;
        /// <summary>
        /// アイテム表示用ダイアログ
        /// </summary>
        [SerializeField]
        CanvasGroup itemDialogGroup;
        /// <summary>
        /// アイテム表示用ダイアログのアイコンルート
        /// </summary>
        [SerializeField]
        RectTransform itemDialogIconRoot;
        /// <summary>
        /// アイテムダイアログのタイトル
        /// </summary>
        [SerializeField]
        Text itemDialogTitleText;
        /// <summary>
        /// アイテムダイアログの説明文
        /// </summary>
        [SerializeField]
        Text itemDialogDescriptionText;
        /// <summary>
        /// ログインボーナス獲得アイテム表示ダイアログの閉じるボタン
        /// </summary>
        [SerializeField]
        Button itemDialogCloseButton;

        /// <summary>ホーム画面モデル</summary>
        private HomeModel homeModel;
        /// <summary>処理ステート</summary>
        private State state = State.None;
        /// <summary>
        /// ログインボーナスのインデックス.
        /// </summary>
        private int loginBonusIndex = 0;
        /// <summary>
        /// 表示するログインボーナスのリスト
        /// </summary>
        private List<HomeModelResource.LoginBonus> loginBonuses = null;
        /// <summary>text_1の音声を再生するか</summary>
        private ReactiveProperty<bool> _playVoice = new ReactiveProperty<bool>(false);
        /// <summary> 再生を中止する指示.</summary>
        private CancellationTokenSource tokenSource = null;

        /// <summary>ログインボーナスの報酬番号</summary>
        private long _loginBonusUnitId = 0;

        /// <summary>
        /// 今どの進捗にあるか
        /// </summary>
        private int CurrentRewardIndex => CurrentLoginBonus.Progress - 1;

        /// <summary>
        /// 表示するログインボーナスの報酬
        /// </summary>
        private LoginBonusRewardEntity CurrentReward => CurrentLoginBonus.LoginBonusRewardList[CurrentRewardIndex];
        /// <summary>
        /// 表示するログインボーナスのリソース
        /// </summary>
        private HomeModelResource.LoginBonus CurrentResource => this.loginBonuses[this.loginBonusIndex];
        /// <summary>
        /// 表示するログインボーナスのエンティティ
        /// </summary>
        private LoginBonusEntity CurrentLoginBonus => this.loginBonuses[this.loginBonusIndex].Entity;
        /// <summary>
        /// ログインボーナスのアイコン
        /// </summary>
        private HomeLoginBonusIcon CurrentRewardIcon { get; set; }

        /// <summary>
        /// トークン
        /// </summary>
        private CancellationToken Token
        {
            // Created on demand: after Skip cancels, disposes and nulls the source, the next chain
            // gets a fresh, uncancelled token. Skip treats a null field as "no token handed out
            // yet" and returns early.
            get
            {
                if (this.tokenSource == null)
                {
                    this.tokenSource = new CancellationTokenSource();
                }

                return this.tokenSource.Token;
            }
        }

        /// <summary>
        /// バインド直後処理
        /// </summary>
        /// <param name="model">本レイヤーを持つシーンのモデル</param>
        public override void Bind(SceneModel model)
        {
            // Clears all visuals before any subscription exists, so the layer starts hidden and
            // empty.
            Reset();

            // ホームの処理フェーズの取得・登録
            this.homeModel = model.FindModel<HomeModel>();
            // Only the InLoginBonus state starts the sequence. Every other home state is filtered
            // out.
            this.homeModel.OnCurrentState
                .Where(s => s == HomeState.InLoginBonus)
                .Subscribe(async homeState =>
                {
                    // With no bonuses the page is never shown and the home flow moves on at once.
                    if (this.homeModel.Resource.LoginBonuses.Count > 0)
                    {
                        // Keeps a reference to the model's own list, not a copy, so the Clear in
                        // HidePage empties the model's list as well.
                        this.loginBonuses = this.homeModel.Resource.LoginBonuses;
                        await ShowPageAsync();
                    }
                    else
                    {
                        this.homeModel.GoToNextState();
                    }
                })
                .AddTo(this.Disposables);

            // 次へ押した処理
            this.nextButton.OnClick(async _ =>
            {
                // Only Message1 and Message2 react. Presses in None, Load, ItemDialog or Hide fall
                // through, so taps during an animation or while the item dialog is open do
                // nothing.
                switch (this.state)
                {
                    // ログインステップの最初のメッセージから報酬ダイアログを表示するのへ
                    case State.Message1:
                        // The first press after the show animation opens the reward item dialog.
                        await ShowItemDialogAsync();
                        break;
                    // 報酬ダイアログからログインボーナスを進めるのへ
                    case State.Message2:
                        // The press after the second speech line moves on, the same path Skip
                        // takes.
                        await ShowNextLoginBonusAsync();
                        break;
                }
            });
            // スキップ押した処理
            skipButton.OnClick(btn => { this.Skip(); });
            // アイテム表示用ダイアログの閉じるボタンを押したら
            this.itemDialogCloseButton.OnClick(async _ =>
            {
                // Closing the item dialog swaps the speech to the second message and ends in
                // Message2.
                await HideItemDialogAsync();
            });

            // キャラクターのセリフを毎フレーム取得してボヨヨンと拡大縮小アニメーションしてやる
            this.talkTextGroup.UpdateAsObservable().Subscribe(_ =>
            {
                var time = Time.time;
                // sin(π/2·t) repeats every 4 seconds, so the scale swings between 0.98 and 1.02.
                // For example, at t = 1 s bound is 1 and the scale is 1.02, and at t = 3 s it is
                // 0.98.
                var bound = Mathf.Sin(Mathf.PI / 2f * time);
                this.talkTextGroup.transform.localScale = 1f * Vector3.one + bound * 0.02f * Vector3.one;
            }).AddTo(this.Disposables);

            // セリフ表示アニメが終わったら発動するはずの音声再生監視
            // 本ビューがロードされた時にインスタンスは既にあるのだが、まだAwakeが終わっていないためログインボーナスでは初期化時にバインドできない
            this._playVoice.Subscribe(isPlayVoice =>
            {
                // A ReactiveProperty notifies only when its value changes, and it also notifies
                // its current value on subscribe, so binding stops any voice. This is why false is
                // written before each bonus: the next true must be a change to replay the voice.
                if (isPlayVoice)
                {
                    // The stored unit id, as a decimal string, and voice type Ev003 select the
                    // clip. The id is set by LoadLoginBonuse before the flag turns true.
                    var entityId = string.Format("{0}", this._loginBonusUnitId);
                    var voiceSetting = VoiceSetting.CreateInstance(entityId, VoiceType.Ev003);
                    voiceSetting.PlayVoice();
                }
                else
                {
                    SingletonMonoBehaviour<VoiceManager>.Instance.StopVoice();
                }
            }).AddTo(this.Disposables);
        }

        /// <summary>
        /// Awakeで呼ぶ時用のリセット
        /// </summary>
        public void Reset()
        {
            // Returns to the initial state and the first bonus. The backgrounds lose their sprites
            // and go to alpha 0, and the character and speech are made transparent.
            this.state = State.None;
            loginBonusIndex = 0;
            SetBgSprite(frontBgImage, null, 0);
            SetBgSprite(backBgImage, null, 0);
            characterImage.sprite = null;
            characterImage.SetAlpha(0);
            talkTextGroup.alpha = 0;
            // The dialog is left at unit scale but fully transparent, so a later scale-in starts
            // from a known size.
            dialogGroup.transform.localScale = Vector3.one;
            dialogGroup.alpha = 0;
            // LoadRewardIcons assigns this again only when an icon's index matches the current
            // progress.
            CurrentRewardIcon = null;
            DeleteAllChildren(beginnerIconLayout);
            DeleteAllChildren(this.normalIconLayout);
            DeleteAllChildren(this.imageDialogIconLayout);
            // The item dialog is deactivated with its close button disabled, so it cannot be
            // closed before it is shown.
            itemDialogGroup.gameObject.SetActive(false);
            itemDialogGroup.alpha = 0;
            itemDialogCloseButton.interactable = false;
            DeleteAllChildren(itemDialogIconRoot);
        }

        /// <summary>
        /// ページの表示を開始する。
        /// </summary>
        /// <returns></returns>
        public async Task ShowPageAsync()
        {
            // Reset runs before Show so nothing from a previous run is visible when the layer
            // appears.
            Reset();
            GetComponent<ViewLayer>().Show();
            // Forces the flag to false so the true raised during the show animation counts as a
            // change and starts the voice.
            this._playVoice.Value = false;
            await ShowLoginBonusAsync();
        }
        /// <summary>
        /// ページを非表示する
        /// </summary>
        public void HidePage()
        {
            // Tears down in this order: hide the layer, clear visuals, empty the shared bonus
            // list, unload the bonus resources, then advance the home state.
            this.GetComponent<ViewLayer>().Hide();
            Reset();
            this.loginBonuses.Clear();
            this.homeModel.Resource.UnloadLoginBonus();
            this.homeModel.GoToNextState();
        }

        /// <summary>
        /// ログインボーナス演出を飛ばす。
        /// </summary>
        private async Task Skip()
        {
            // Ignored while the current bonus is being hidden, that is, between
            // ShowNextLoginBonusAsync setting Hide and the next ShowLoginBonusAsync setting Load.
            if (this.state == State.Hide)
            {
                return;
            }

            // StackOverFlowException対策(アプリケーション終了するっぽいのでここでキャッチ)
            if (this.tokenSource == null)
            {
                return;
            }

            // The reward item dialog is closed along with the skip so it cannot be closed later.
            itemDialogCloseButton.interactable = false;
            // The item dialog disappears at once, without the fade used by HideItemDialogAsync.
            itemDialogGroup.gameObject.SetActive(false);
            itemDialogGroup.alpha = 0;

            // Cancelling ends any await that uses Token with a TaskCanceledException, which the
            // try blocks catch. Disposing and nulling lets the Token getter build a new source for
            // the next chain.
            this.tokenSource.Cancel();
            this.tokenSource.Dispose();
            this.tokenSource = null;

            // Continues exactly as a Message2 press would: hide this bonus, then show the next one
            // or close the page.
            await ShowNextLoginBonusAsync();
        }

        /// <summary>
        /// ログインボーナスを表示する処理
        /// </summary>
        /// <returns></returns>
        private async Task ShowLoginBonusAsync()
        {
            try
            {
                // Load keeps the next button inert until the whole show chain has finished.
                this.state = State.Load;

                // とりあえずログインボーナスを表示。セリフは後で
                LoadLoginBonuse();

                // The background effect (0.5 s) and the dialog scale-in (0.3 s) start together.
                // Then the character, the speech fade and the current icon's one-second stamp
                // follow in sequence, all under Token so Skip can abort them.
                await Observable.WhenAll(BgShowAnimation(0.5f), DialogShowAnimation(0.3f))
                    .SelectMany(CharacterShowAnimation(0.3f))
                    .SelectMany(TextShowAnimation(0.3f))
                    .SelectMany(CurrentRewardIcon.StampAnimation(1f))
                    .ToTask(this.Token);

                // Reached only when the chain completes. A cancelled chain skips this and leaves
                // the state as Skip set it.
                this.state = State.Message1;
            }
            catch (TaskCanceledException ex)
            {
                // Skip() で抜けます
            }
        }
        /// <summary>
        /// 次のログインボーナスを表示する。
        /// </summary>
        /// <returns></returns>
        private async Task ShowNextLoginBonusAsync()
        {
            try
            {
                // ログインボーナスを消す。
                this.state = State.Hide;
                // Replays the show animations with zero duration, bringing every element to its
                // shown pose before hiding. This matters after Skip, which can stop the show chain
                // midway.
                await Observable.WhenAll(this.BgShowAnimation(0.0f), DialogShowAnimation(0.0f))
                    .SelectMany(CharacterShowAnimation(0.0f))
                    .SelectMany(TextShowAnimation(0.0f))
                    .SelectMany(CurrentRewardIcon.StampAnimation(0.0f));
                // The dialog is set to full size and opacity so the scale-out below starts from a
                // fixed state.
                this.dialogGroup.transform.localScale = Vector3.one;
                this.dialogGroup.alpha = 1;
                // The speech hide animation is combined with the dialog scale-out and the
                // character slide-out before the index moves on.
                await this.TextHideAnimation().WhenAll(
                    _ => DialogHideAnimation(),
                    _ => CharacterHideAnimation()
                );

                // Every Current… property reads through this index, so incrementing it makes the
                // next ShowLoginBonusAsync load the next bonus.
                this.loginBonusIndex++;

                // 次のログインボーナスがある場合は
                if (loginBonusIndex < this.loginBonuses.Count)
                {
                    // Resets the voice flag so the next bonus's speech animation triggers a new
                    // voice for its unit.
                    _playVoice.Value = false;
                    await this.ShowLoginBonusAsync();
                }
                else
                {
                    // ログインボーナスが無くなったらページを閉じる
                    SingletonMonoBehaviour<VoiceManager>.Instance.StopVoice();
                    // After the last bonus the voice is stopped and the page is torn down.
                    this.HidePage();
                }


            }
            catch (TaskCanceledException ex)
            {
            }
        }

        /// <summary>
        /// 背景を表示するアニメーション
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        private IObservable<IAnimation> BgShowAnimation(float time = 0.5f)
        {
            // Feeds a linear 0→1 value into SetBgEffect over time seconds. With time 0 the value
            // goes straight to its end.
            return this.frontBgImage.Anim()
                .MoveValue(SetBgEffect, () => new CurveUtil.Curve<float>(t => t), time);
        }

        /// <summary>
        /// セリフのアニメーション
        /// </summary>
        /// <returns></returns>
        private IObservable<IAnimation> TextShowAnimation(float time = 0.3f)
        {
            var anim = this.talkTextGroup.Anim();

            // 音声再生指示
            this._playVoice.Value = true;

            // With empty text no fade is added and the bare animation is returned.
            if (!string.IsNullOrEmpty(talkText.text))
            {
                return anim.FadeIn(time);
            }
            else
            {
                return anim;
            }
        }
        /// <summary>
        /// セリフのアニメーション
        /// </summary>
        /// <returns></returns>
        private IObservable<IAnimation> TextHideAnimation()
        {
            var anim = this.talkTextGroup.Anim();
            // Mirrors TextShowAnimation: a 0.3 s fade-out only when there is text.
            if (!string.IsNullOrEmpty(talkText.text))
            {
                return anim.FadeOut(0.3f);
            }
            else
            {
                return anim;
            }
        }

        /// <summary>
        /// キャラクターのアニメーション
        /// </summary>
        /// <returns></returns>
        private IObservable<IAnimation> CharacterShowAnimation(float time = 0.3f)
        {
            // Show uses an offset of (-300, 0) with QuartEaseOut. The hide animation below uses
            // (300, 0) with QuartEaseIn, the opposite sign on x.
            return this.characterImage.Anim()
                .MoveIn(new Vector2(-300, 0), time, CurveUtil.Easing.QuartEaseOut);
        }

        /// <summary>
        /// キャラクターのアニメーション
        /// </summary>
        /// <returns></returns>
        private IObservable<IAnimation> CharacterHideAnimation()
        {
            return this.characterImage.Anim()
                .MoveOut(new Vector2(300, 0), 0.3f, CurveUtil.Easing.QuartEaseIn);
        }
        /// <summary>
        /// フレーム背景のアニメーション
        /// </summary>
        /// <returns></returns>
        private IObservable<IAnimation> DialogShowAnimation(float time = 0.3f)
        {
            // The dialog scales in from 2× size. DialogHideAnimation scales it out toward 0.5×,
            // both over eased curves.
            return this.dialogGroup.Anim()
                .ScaleIn(2 * Vector2.one, time, CurveUtil.Easing.QuartEaseInOut);
        }
        /// <summary>
        /// フレーム背景のアニメーション
        /// </summary>
        /// <returns></returns>
        private IObservable<IAnimation> DialogHideAnimation()
        {
            return this.dialogGroup.Anim()
                .ScaleOut(0.5f * Vector2.one, 0.3f, CurveUtil.Easing.QuartEaseInOut);
        }

        /// <summary>
        /// アイテムダイアログを表示する
        /// </summary>
        /// <returns></returns>
        private async Task ShowItemDialogAsync()
        {
            // ItemDialog makes the next button inert until the close button finishes
            // HideItemDialogAsync.
            this.state = State.ItemDialog;

            // The title uses the progress number, so progress 3 gives "3日目ログインボーナス".
            itemDialogTitleText.text = $"{this.CurrentLoginBonus.Progress}日目ログインボーナス";
            // Each item becomes "Name×Quantity" on its own line, followed by a fixed sentence. For
            // example, items A×1 and B×5 give "A×1\nB×5\nがプレゼントに送られました。". Aggregate has no seed,
            // so an empty reward item list throws InvalidOperationException here.
            itemDialogDescriptionText.text = this.CurrentReward.RewardItemList
                .Select(item => $"{item.Name}×{item.Quantity}")
                .Aggregate((a, b) => a + "\n" + b) + "\nがプレゼントに送られました。";

            // Old icons are removed first, then one icon is built per reward item under the icon
            // root.
            DeleteAllChildren(itemDialogIconRoot);
            foreach (var itemEntity in this.CurrentReward.RewardItemList)
            {
                SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.MakeItemIcon(itemDialogIconRoot,
                    itemEntity, false, false, null, true);
            }
            // The dialog is activated before its 0.25 s fade-in. The close button becomes usable
            // only after the fade.
            itemDialogGroup.gameObject.SetActive(true);
            await this.itemDialogGroup.Anim()
                .FadeIn(0.25f);

            // おくりものボタンを押させる
            itemDialogCloseButton.interactable = true;
        }

        /// <summary>
        /// 報酬表示ダイアログを消す
        /// </summary>
        /// <returns></returns>
        private async Task HideItemDialogAsync()
        {
            try
            {
                // おくりものボタンを押せないようにする
                itemDialogCloseButton.interactable = false;
                // The close button is locked first so a second press cannot start another fade.
                // The dialog is deactivated only after the fade-out completes.
                await this.itemDialogGroup.Anim()
                    .FadeOut(0.25f);
                itemDialogGroup.gameObject.SetActive(false);

                // セリフがあったらセリフを差し替え
                if (!string.IsNullOrEmpty(this.talkText.text))
                {
                    // Fades the first line out, waits 0.2 s, swaps in the formatted Message2, and
                    // fades back in, all under Token so Skip can cut it short. With no speech text
                    // the state moves straight to Message2.
                    await TextHideAnimation()
                        .Delay(0.2f, TimeNode.UI)
                        .Do(_ => this.talkText.text = this.FixLoginBonusMessage(this.CurrentReward.Message2))
                        .SelectMany(TextShowAnimation())
                        .ToTask(this.Token);
                }
                // Message2 lets the next press move on to the next bonus.
                this.state = State.Message2;
            }
            catch (TaskCanceledException ex)
            {
                // Skip() で抜けます
            }
        }

        /// <summary>
        /// 子要素を削除する
        /// </summary>
        /// <param name="t"></param>
        private void DeleteAllChildren(Transform t)
        {
            // Only direct children are destroyed. Null entries are skipped.
            foreach (var child in t.Children())
            {
                if (child != null)
                {
                    Destroy(child.gameObject);
                }
            }
        }

        /// <summary>
        /// 背景画像を設定する
        /// </summary>
        /// <param name="bgImage"></param>
        /// <param name="sprite"></param>
        /// <param name="alpha"></param>
        private void SetBgSprite(Image bgImage, Sprite sprite, float alpha)
        {
            // A null sprite forces alpha 0 whatever alpha is passed. Otherwise the image is
            // stretched to its parent keeping the texture's aspect, for example 1920×1080 gives a
            // ratio of about 1.78.
            bgImage.sprite = sprite;
            bgImage.SetAlpha(sprite != null ? alpha : 0);
            if (sprite != null)
            {
                bgImage.rectTransform.StretchToParentPreserveAspect((float) sprite.texture.width /
                                                                    sprite.texture.height);
            }
        }
        /// <summary>
        /// 背景画像にエフェクトを設定する
        /// </summary>
        /// <param name="val"></param>
        private void SetBgEffect(float val)
        {
            // val runs 0→1. The halo colour's alpha is 0xff·val truncated to a byte, so 0.5 gives
            // 127, and the range lerps from 90 down to 0, so 0.5 gives 45.
            Color32 blurredColor = this.bgHaloController.BlurredColor;
            blurredColor.a = (byte) (0xff * val);
            this.bgHaloController.BlurredColor = blurredColor;
            this.bgHaloController.BlurredRange = Mathf.Lerp(90, 0, val);
            // Marks the front image's mesh for rebuild so the changed halo settings are drawn.
            frontBgImage.SetVerticesDirty();
        }

        /// <summary>
        /// ログインボーナスを読み込む
        /// </summary>
        private void LoadLoginBonuse()
        {
            // The outgoing front sprite moves to the back image at full alpha, the new background
            // goes into the front at alpha 0, and the effect restarts at 0 for BgShowAnimation to
            // raise.
            SetBgSprite(backBgImage, frontBgImage.sprite, 1);
            SetBgSprite(frontBgImage, CurrentResource.Background, 0);
            SetBgEffect(0);
            // A resource with an explanation image uses the image dialog, otherwise the frame
            // dialog. Only the active dialog's title and image sprites are set, each at native
            // size.
            bool imageMode = CurrentResource.Image != null;
            imageDialogRoot.gameObject.SetActive(imageMode);
            frameDialogRoot.gameObject.SetActive(!imageMode);
            if (imageMode)
            {
                imageDialogTitleImage.sprite = CurrentResource.Title;
                imageDialogTitleImage.SetNativeSize();
                imageDialogImage.sprite = CurrentResource.Image;
                imageDialogImage.SetNativeSize();
            }
            else
            {
                dialogTitleImage.sprite = CurrentResource.Title;
                dialogTitleImage.SetNativeSize();
            }

            // Stored for the _playVoice subscriber, which builds the voice id from it.
            this._loginBonusUnitId = CurrentReward.UnitId;
            // The unit's view setting, chosen by unit id and variation number, feeds the pivot
            // calculation for the character sprite.
            ResourceViewSettingEntity resourceViewSetting = ResourceService.Instance.GetUnitResourceViewSetting(CurrentReward.UnitId, CurrentReward.VariationNumber);            
            characterImage.sprite = CurrentResource.Character;
            characterImage.rectTransform.pivot = ImageUtilityConfig.GetImagePivot(resourceViewSetting, CurrentResource.Character, true);
            // The position is reset so each character starts from the same anchored spot before
            // the slide-in.
            characterImage.rectTransform.anchoredPosition = Vector2.zero;
            characterImage.SetNativeSize();
            // Message1 is shown first. Message2 replaces it after the item dialog closes.
            talkText.text = FixLoginBonusMessage(CurrentReward.Message1);

            this.LoadRewardIcons();
        }

        /// <summary>
        /// ログインボーナスの報酬アイコンを読み込む
        /// </summary>
        private void LoadRewardIcons()
        {
            // Picks the icon layout and page size for this bonus, then builds one page of day
            // icons around the current progress.
            var loginBonus = this.CurrentLoginBonus;
            // 画像がある場合はビギナー用と同じ扱いにして良い
            bool imageMode = CurrentResource.Image != null;
            // ビギナー用ダイアログかどうか
            bool forBeginner = !imageMode && loginBonus.FrameQuantity <= 7;
            if (!imageMode)
            {
                // 背景色を変える
                dialogBackgroundImage.sprite = forBeginner ? dialogGreenBackgroundSprite : dialogBlueBackgroundSprite;
                // ビギナー用大きなアイコンを出すかどうか
                beginnerBigIcon.gameObject.SetActive(forBeginner);
                // Only one of the beginner and normal layouts is active in frame mode.
                beginnerIconLayout.gameObject.SetActive(forBeginner);
                normalIconLayout.gameObject.SetActive(!forBeginner);
            }

            // 親子付けレイアウトレイアウトを選択する
            RectTransform iconLayout = imageMode ? imageDialogIconLayout : forBeginner ? beginnerIconLayout : normalIconLayout;

            // Clears the chosen layout so icons from the previous bonus do not accumulate.
            this.DeleteAllChildren(iconLayout);

            // レイアウト条件で次に表示するアイコンの個数を変える
            int currentPageRewardIconNum = imageMode || forBeginner ? 7 : 10;
            // 一番最初のアイコンはどこか
            int start = currentPageRewardIconNum * (this.CurrentRewardIndex / currentPageRewardIconNum);
            // 一番最後のアイコンはどこか
            int last = Mathf.Min(start + currentPageRewardIconNum - 1, loginBonus.LoginBonusRewardList.Count - 1);
            for (int i = start; i <= last; i++)
            {
                // ElementAtOrDefault returns null rather than throwing if i is outside the reward
                // list.
                var reward = loginBonus.LoginBonusRewardList.ElementAtOrDefault(i);
                // In beginner mode the last slot on the page reuses the big icon instead of a new
                // instance.
                HomeLoginBonusIcon icon = forBeginner && i == last
                    ? beginnerBigIcon // ビギナー用の場合は、ボーナスの数より大きい素材を使う
                    : Instantiate(iconPrefab, iconLayout);
                // Passes the 1-based day number and true for days before today's reward, which are
                // already earned.
                icon.Load(reward, i + 1, i < CurrentRewardIndex);
                // 獲得済みのアイコンを基準にスタンプを押す
                if (i == CurrentRewardIndex)
                {
                    // Today's icon is kept so the show chain can end on its stamp animation.
                    this.CurrentRewardIcon = icon;
                }
            }
        }

        /// <summary>
        /// ログインボーナスのメッセージのフォーマット
        /// </summary>
        private string FixLoginBonusMessage(string message)
        {
            return message.Replace(" ", "\u00A0").Replace("<br>", "\n");
        }

        /// <summary>
        /// 処理ステート
        /// </summary>
        private enum State
        {
            /// <summary>
            /// Moves in order: None after Reset, Load while a bonus animates in, Message1 on the
            /// first line, ItemDialog while rewards are shown, Message2 on the second line, and
            /// Hide while the bonus animates out.
            /// </summary>
            None,
            Load,
            Message1,
            ItemDialog,
            Message2,
            Hide
        }
    }
}
