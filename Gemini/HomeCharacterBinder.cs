/*
 * Runs the home-screen character: Bind subscribes to the home model so that an arrival voice plays
 * when the state becomes Ready, the character is rebuilt on emote reload, and body touches are
 * handled. Three timers are advanced each frame outside the tutorial to change the wait motion,
 * play an idle monologue and clear the touch streak. Every voice goes through the PlayVoice
 * overloads, which build a file path from unitId, change the face and restart the idle timers.
 * SetEmotePlayer loads emote data asynchronously, or shows a stand image when emote animation is
 * off or loading fails. hasLoadedCharacter and the Ready state must both hold before the arrival
 * voice plays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Home;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;

using ServerProvider = GeServerAgent.ServerProvider;
using Gemini.Config;
using Gemini.Resource;
using Gemini.Resource.Sound;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Debug = UnityEngine.Debug;


namespace Gemini
{
    public partial class HomeCharacterBinder : DefaultBinder
    {
        /// <summary>
        /// Parent of the emote player; it is switched off while data loads and switched back on
        /// only after a successful load, so a half-built character is never shown.
        /// </summary>
        [SerializeField]
        private Transform emoteRoot;

        /// <summary>
        /// Null when no emote is loaded or stand-image mode is active; every Set* helper and
        /// IsPlayingVoice checks for null first.
        /// </summary>
        private Scenario.PlayerInfo emotePlayer;

        /// <summary>
        /// Extra multiplier applied to the touch-area parent's scale, on top of the screen-ratio
        /// adjustment and the character's size.
        /// </summary>
        private const float TouchAdjust = 1.0625f;

        #region Timer Properties
        /// <summary>
        /// Fires the wait-motion change every 5 units of TimeNode.UI.Delta; each played voice
        /// restarts it.
        /// </summary>
        private Timer waitMotionTimer = new Timer(5);
        /// <summary>
        /// Plays the idle monologue after 600 units with no voice; each played voice restarts it.
        /// </summary>
        private Timer leaveVoiceTimer = new Timer(600);
        /// <summary>
        /// Clears touchCount and isAngry when it fires; the first touch of a streak restarts it, so
        /// a streak lasts 3 units from that touch.
        /// </summary>
        private Timer touchCountResetTimer = new Timer(3);
        #endregion Timer Properties

        #region Maximum Number of Times Touch is allowed
        /// <summary>
        /// Touches counted in the current streak; with maxTouchCount at 5, touches one to five play
        /// voices and the sixth makes the character angry.
        /// </summary>
        private int touchCount = 0;
        private int maxTouchCount = 5;
        #endregion Touch Maximum Number

        #region Property
        /// <summary>
        /// 初回起動時かどうか
        /// </summary>
        bool firstLoading = true;

        /// <summary>
        /// While true, Touch returns at once until touchCountResetTimer fires and clears it.
        /// </summary>
        private bool isAngry = false;

        /// <summary>
        /// Current character's unit id, used in voice file paths and asset bundle names;
        /// SetEmotePlayer compares it with the incoming id to decide whether the old bundle name is
        /// dropped.
        /// </summary>
        private long unitId;
        private int variationNo;

        /// <summary>
        /// タッチエリアのゲームオブジェクト
        /// </summary>
        private GameObject[] TouchAreas;

        #endregion Property

        /// <summary>
        /// ホームモデル
        /// </summary>
        private HomeModel _homeModel;

        /// <summary>
        /// キャラクターの読み込みが完了したか
        /// </summary>
        private bool hasLoadedCharacter = false;

        /// <summary>
        /// 独白ボイスがスキップされたかどうか
        /// </summary>
        public bool isLeaveVoicePlay = false;

        /// <summary>
        /// Reference aspect ratio of 16:9 used by GetScreenRatioAdjust.
        /// </summary>
        private float DefaultScreenRatioWidth
        {
            get
            {
                return 16.0f / 9.0f;
            }
        }

        /// <summary>
        /// Inverse of the reference ratio, used for the vertical part of the screen adjustment.
        /// </summary>
        private float DefaultScreenRatioHeight
        {
            get
            {
                return 9.0f / 16.0f;
            }
        }

        /// <summary>
        /// Every subscription is added to Disposables, and all but the per-frame timer stream are
        /// also tied to this component's lifetime with AddTo(this).
        /// </summary>
        public override void Bind(SceneModel model)
        {
            var home = model.FindModel<HomeModel>();
            _homeModel = home;

            // ホーム画面の状態がReadyになったらボイスを再生する
            // 放置はボイスを再生しない
            home.OnCurrentState
                .Where(homeState => HomeState.Ready == homeState)
                .Subscribe(_ => { PlayLoadVoice(); })
                .AddTo(this)
                .AddTo(Disposables)
                ;

            // エモートの再読み込みのたびに変更されたエモートを適用する
            home.OnEmoteReload
                .Subscribe(_ =>
                {
                    // Rebuilds the character from GetHomeUnit, since no unit is passed;
                    // SetEmotePlayer updates unitId synchronously outside the tutorial, so the
                    // voice load that follows targets the new unit.
                    InitializeEmotePlayer(home);
                    StartCoroutine(LoadHomeUnitVoice(unitId));
                })
                .AddTo(this)
                .AddTo(Disposables);

            // ホーム待機中に身体のボタンが押されたら、タッチ時の処理を行う
            home.OnTouchCharacter
                .Subscribe(val =>
                {
                    // A null value is treated by Touch as a general tap rather than a body-part
                    // tap.
                    Touch(val);
                })
                .AddTo(this)
                .AddTo(Disposables);

            // ここから、ホーム画面待機中とキャラクター独白関連の処理
            // ホームキャラクターの待機モーションを変更する残り時間

            waitMotionTimer.Action = () => ChangeWaitMotion();

            // キャラクターの独白ボイスを流す残り時間
            leaveVoiceTimer.Action = PlayLeaveVoice;

            // タッチ連打による怒りを保持する時間を計測するタイマー
            touchCountResetTimer.Action = () => { touchCount = 0; isAngry = false; };

            // Rebuilds the touch areas for the given unit with the flag 0, while the post-load
            // path in SetEmotePlayer passes 1.
            home.OnUnitBodyTouch
                .Subscribe(unitId =>
                {
                    AddBodyTouchArea(unitId, 0);
                })
                .AddTo(this)
                .AddTo(Disposables);


            // 上記、キャラクターの独白ボイスを流す部分
            // 放置は独白ボイスを再生しない
            this.UpdateAsObservable()
                .Where(_ => !TutorialInfo.Instance.IsTutorialActive())
                .Where(_ => null == emotePlayer || HomeState.Ready == home.CurrentState)
                .Subscribe(_ =>
                {
                    // Timers advance only outside the tutorial and, when an emote player exists,
                    // only in the Ready state; with no emote player, as in stand-image mode, they
                    // advance in any state.
                    waitMotionTimer.Update(TimeNode.UI.Delta);
                    leaveVoiceTimer.Update(TimeNode.UI.Delta);
                    touchCountResetTimer.Update(TimeNode.UI.Delta);
                })
                .AddTo(Disposables);
        }

        /// <summary>
        /// エモート > 身体モーション(Timelineラベル名の先頭二文字に"b1"が含まれている)モーションアニメを適用する。
        /// </summary>
        /// <param name="t"></param>
        private void SetAnim(params EmoteAnimType[] t)
        {
            // Picks one of the given types at random and applies its label; SetAnim and SetFace
            // both write mainTimelineLabel, so whichever runs last wins.
            if (emotePlayer != null)
            {
                //アニメーション
                emotePlayer.Emote.mainTimelineLabel = Config.EmoteAnimationConfig.GetLabel(RandomUtil.Pick(t));
            }
        }

        /// <summary>
        /// エモート > 身体モーション(Timelineラベル名の先頭二文字に"f1"が含まれている)モーションアニメを適用する。
        /// </summary>
        /// <param name="t"></param>
        private void SetFace(params EmoteFaceType[] t)
        {
            // Writes the same timeline slot as SetAnim, so a face change replaces any body motion
            // set there.
            if (emotePlayer != null)
            {
                //アニメーション
                emotePlayer.Emote.mainTimelineLabel = Config.EmoteAnimationConfig.GetLabel(RandomUtil.Pick(t));
            }
        }

        /// <summary>
        /// エモート > 身体モーション(Timelineラベル名の先頭二文字に"l2"が含まれている)モーションアニメを適用する。
        /// </summary>
        /// <param name="t"></param>
        private void SetLoop(params EmoteLoopType[] t)
        {
            // Loop motions use diffTimelineSlot1, separate from the main label, so they run
            // alongside face and body motions.
            if (emotePlayer != null)
            {
                //アニメーション
                emotePlayer.Emote.diffTimelineSlot1 = Config.EmoteAnimationConfig.GetLabel(RandomUtil.Pick(t));
            }
        }

        /// <summary>
        /// Move motions use diffTimelineSlot2; slot3 is set once after loading in SetEmotePlayer.
        /// </summary>
        private void SetMove(params EmoteMoveType[] t)
        {
            if (emotePlayer != null)
            {
                //アニメーション
                emotePlayer.Emote.diffTimelineSlot2 = Config.EmoteAnimationConfig.GetLabel(RandomUtil.Pick(t));
            }
        }

        /// <summary>
        /// ホームの来訪時ボイスを再生する
        /// </summary>
        private void PlayLoadVoice()
        {
            // Called from the Ready subscription and again when loading finishes, so the voice
            // plays on whichever of the two happens second.
            if (!hasLoadedCharacter || _homeModel.CurrentState != HomeState.Ready) return;
            HomeVoice entity = null;

            // The HomeShow voice is only tried on the first call that passes the guard; later
            // calls go straight to the time-slot voice and then the occasional voice.
            if (firstLoading)
            {
                entity = HomeService.Instance.FindHomeVoice(HomeVoiceType.HomeShow, _homeModel.CharacterUnitId);
                firstLoading = false;
            }

            // ホーム来訪時ボイスがセットされていない場合
            if (null == entity)
            {
                // Get[ホームその他(来訪時)ボイス]指定ユニットの時間帯識別値をもとにホームその他(来訪時)ボイスを返却する。
                entity = HomeService.Instance.FindHomeVoice(HomeVoiceType.HomeTimeSlotShow, _homeModel.CharacterUnitId);
            }
            // 時間帯その他(来訪時)ボイスがセットされていない場合
            if (null == entity)
            {
                // Get[ホーム偶発(来訪時)ボイス]指定ユニットをもとにホーム偶発(来訪時)ボイスを返却する。
                entity = HomeService.Instance.FindHomeVoice(HomeVoiceType.HomeOccasional, _homeModel.CharacterUnitId);
            }

            // ホームボイスデータ展開指示
            HomeService.Instance.ResetHomeVoice();
            // entity can still be null here; PlayVoice then starts loading the unit's voice data
            // instead of playing anything.
            PlayVoice(entity);
        }

        /// <summary>
        /// Get[ホームキャラクタータップボイス]指定ユニットをもとに、ホームキャラクタータップボイスを返却する。
        /// </summary>
        private void PlayClickVoice()
        {
            // Tap voice for a touch with no body part; a null result falls back to loading voice
            // data.
            PlayVoice(HomeService.Instance.FindHomeVoice(HomeVoiceType.HomeCharacterTap, _homeModel.CharacterUnitId));
        }

        /// <summary>
        /// 身体タップボイスを再生する
        /// </summary>
        /// <param name="body"></param>
        private void PlayBodyClickVoice(UnitBodyTouchEntity body)
        {
            // A null body plays nothing, though Touch has already counted it toward the streak.
            if (body == null)
            {
                return;
            }
            // The entity stores the face as a number, which is cast to EmoteFaceType here.
            PlayVoice(body.VoiceResourceId, (EmoteFaceType)body.EmoteFace);
        }

        /// <summary>
        /// Get[ホームキャラクタータップ連続ボイス]指定ユニットをもとに、ホームキャラクタータップ連続ボイスを返却する。
        /// </summary>
        private void PlayClickRepeatedlyVoice()
        {
            PlayVoice(HomeService.Instance.FindHomeVoice(HomeVoiceType.HomeCharacterTappedRepeatedly, _homeModel.CharacterUnitId));
        }

        /// <summary>
        /// Get[ホーム独白ボイス]指定ユニットをもとに、ホーム独白ボイスを返却する。
        /// </summary>
        private void PlayLeaveVoice()
        {
            // When isLeaveVoicePlay is true the monologue is skipped; the timer still restarts at
            // 0 after firing.
            if (isLeaveVoicePlay == false)
            {
                // Voice type HomeStolen is used as the idle monologue, fired by leaveVoiceTimer.
                PlayVoice(HomeService.Instance.FindHomeVoice(HomeVoiceType.HomeStolen, _homeModel.CharacterUnitId));
            }
        }

        /// <summary>
        /// ホームキャラクターのボイスを再生する
        /// </summary>
        /// <param name="voice"></param>
        private void PlayVoice(HomeVoice voice)
        {
            // With no voice entry, the unit's voice data is loaded and nothing plays; the idle
            // timers are not restarted on this path.
            if (null == voice)
            {
                StartCoroutine(LoadHomeUnitVoice(unitId));

                return;
            }
            PlayVoice(voice.ResourceId, voice.EmoteFace);
        }

        /// <summary>
        /// ボイスを再生し、ホームキャラクターの表情を変更する
        /// </summary>
        /// <param name="resourceId"></param>
        /// <param name="faceType"></param>
        private void PlayVoice(string resourceId, EmoteFaceType faceType)
        {
            // For unitId 1001 and resourceId "tap_01" the path is "1001/1001_tap_01.mp3"; the face
            // change and timer restarts that follow mean both idle timers count from this voice.
            PlayVoice($"{unitId}/{unitId}_{resourceId}.mp3");
            //set face
            SetFace(faceType); //　ホーム立ち絵用に表情変更（喜怒哀楽）
                               // タイマー
            leaveVoiceTimer.Reset();
            waitMotionTimer.Reset();
        }

        /// <summary>
        /// ボイスを再生中かどうか
        /// </summary>
        /// <returns></returns>
        private bool IsPlayingVoice()
        {
            // Reports the lip-sync player's state, so it is false in stand-image mode.
            if (emotePlayer == null) return false;
            return emotePlayer.LipSynch.isPlaying;
        }
        /// <summary>
        /// ボイスファイルへのパスを受け取り、ホームキャラクターが再生するボイスをそのファイルに変更する
        /// </summary>
        /// <param name="voicePath"></param>
        private void PlayVoice(string voicePath)
        {
            // Stopping the current voice first makes the new voice replace it instead of
            // overlapping.
            VoiceSetting voiceSetting = VoiceSetting.CreateInstance(voicePath);
            VoiceManager.Instance.StopVoice();
            voiceSetting.PlayVoice();
        }

        /// <summary>
        /// 通常タッチ
        /// </summary>
        private void Touch(UnitBodyTouchEntity body = null)
        {
            // すでに怒っている場合は再生しない
            if (isAngry)
            {
                // While angry, every touch is ignored and does not extend the streak.
                return;
            }
            // The first touch of a streak restarts the reset window, so the count clears 3 units
            // after it.
            if (touchCount == 0)
            {
                touchCountResetTimer.Reset();
            }
            // ボイス再生回数をインクリメントしつつMAXを超えていたら怒る
            if (maxTouchCount <= touchCount++)
            {
                // 怒る
                Angry();
                // touchCount++ compares the old value: touches one to five see 0 to 4 and pass,
                // and the sixth sees 5 and lands here.
                return;
            }

            // 通常タッチの場合はbodyはnull
            if (null == body)
            {
                // A null body means a general tap on the character, not on a touch area.
                PlayClickVoice();
                return;
            }
            // 身体タッチ
            PlayBodyClickVoice(body);
        }

        /// <summary>
        /// 連続タップボイスを再生し、怒っている状態にする
        /// </summary>
        private void Angry()
        {
            // The repeated-tap voice plays before isAngry is set, and PlayVoice also restarts the
            // idle timers.
            PlayClickRepeatedlyVoice();
            isAngry = true;
        }

        /// <summary>
        /// Clears the loaded flag first so a Ready event during the rebuild cannot play a voice for
        /// the previous character; destroying the old player makes SetEmotePlayer create a new one.
        /// A null unit falls back to GetHomeUnit.
        /// </summary>
        public void InitializeEmotePlayer(HomeModel home, HomeUnitEntity homeUnitInfo = null)
        {
            hasLoadedCharacter = false;
            if (null != emotePlayer)
            {
                EmoteManager.Instance.DestroyEmotePlayer(emotePlayer.Emote);
                emotePlayer = null;
            }
            SetEmotePlayer(home, homeUnitInfo ?? GetHomeUnit());
        }

        #region Random Character

        /// <summary>
        /// Starts from the server's home setting and replaces it with afterUnitInfo when one is
        /// given; if the random-character option is on and no tutorial is active, both are replaced
        /// by a random pick.
        /// </summary>
        public HomeUnitEntity GetHomeUnit(HomeUnitEntity afterUnitInfo = null)
        {
            var homeSetting = ServerProvider.Model.Home.GetHomeSettingInfo();
            var unitInfo = new HomeUnitEntity
            {
                UnitId = homeSetting.UnitId,
                VariationNo = homeSetting.VariationNumber,
            };

            if (null != afterUnitInfo)
            {
                unitInfo = afterUnitInfo;
            }

            // OKであればランダム地味を調査
            if (OptionService.Instance.OptionData.IsEnabledRandomCharacter &&
                !TutorialInfo.Instance.IsTutorialActive())
            {
                var randomUnits = new Dictionary<string, HomeUnitEntity>();
                // Key for unit 1001 variation 2 is "1001_2", so units sharing an id and variation
                // are added once.
                Func<long,int, string> MakeKey = (long id, int variationNo) => $"{id}_{variationNo}";

                foreach (var unit in UnitService.Instance.GetAllUnits())
                {
                    var key = MakeKey((long)unit.UnitId, unit.VariationNumber);
                    if (randomUnits.ContainsKey(key))
                    {
                        continue;
                    }

                    randomUnits.Add(key, new HomeUnitEntity
                    {
                        UnitId = (long)unit.UnitId,
                        VariationNo = unit.VariationNumber,
                    });
                }

                // Picks among the distinct unit/variation pairs, not among raw unit entries.
                unitInfo = RandomUtil.Pick(randomUnits.Values);
            }

            return unitInfo;
        }

        #endregion

        /// <summary>
        /// In the tutorial it returns before touching unitId or hasLoadedCharacter, so the
        /// character stays unloaded.
        /// </summary>
        private void SetEmotePlayer(HomeModel home, HomeUnitEntity unitInfo)
        {
            // エモートを使わないチュートリアルの状態ではロードしない(AddEmote取れなくなるので)
            if (TutorialInfo.Instance.IsTutorialActive()) return;

            //元キャラの情報を退避しておく
            var oldUnitId = unitId;
            // Holds the previous id, which is 0 on the first call before any unit is set.
            var beforeUnitId = unitId;

            //現在キャラ情報の更新
            unitId = unitInfo.UnitId;
            // Only the unit id is compared; a change of variation within one unit keeps the old
            // bundle name.
            var isSameUnit = beforeUnitId == unitId;

            variationNo = unitInfo.VariationNo;
            home.CharacterUnitId = unitId;
            home.VariationNumber = variationNo;

            // 先にエモートルートを非アクティブにする
            emoteRoot.gameObject.SetActive(false);
            // Passing a unit shows its stand image; passing null, as after a successful emote
            // load, clears it.
            Action<HomeUnitEntity> onLoadStandImage = (sender) =>
            {
                home.HomeUnitForStandImage = sender;
            };

            // With emote animation off, any emote player is destroyed, the stand image is shown,
            // and the character counts as loaded at once, so the arrival voice can play right
            // away.
            if (!OptionService.Instance.OptionData.IsEnabledEmoteAnimation)
            {
                // 立ち絵に変更
                if (null != emotePlayer)
                {
                    EmoteManager.Instance.DestroyEmotePlayer(emotePlayer.Emote);
                    emotePlayer = null;
                }

                onLoadStandImage(unitInfo);

                hasLoadedCharacter = true;
                PlayLoadVoice();
                return;
            }

            // An existing player is reused; InitializeEmotePlayer has always cleared it before
            // getting here.
            if (null == emotePlayer)
            {
                // EmoteManager にエモート取得に行く
                EmotePlayer emoteObj = EmoteManager.Instance.GetEmotePlayer();
                // SetParent with false keeps local values, so the player is then placed at the
                // root's origin.
                if (emoteObj.transform.parent != emoteRoot)
                {
                    emoteObj.transform.SetParent(emoteRoot, false);
                }
                emoteObj.transform.localPosition = Vector3.zero;
                // The lip-sync source is set only when a new player is made, so a reused player
                // keeps its source.
                emotePlayer = emoteObj.GetComponent<Scenario.PlayerInfo>();

                // 口パク用のオーディオソースを設定する
                emotePlayer.SetLipSyncAudioSource(VoiceManager.Instance.GetScenarioDefaultAudioSource());
            }
            // Makes sure a reused player also sits under emoteRoot.
            if (emotePlayer.transform.parent != emoteRoot)
            {
                emotePlayer.transform.SetParent(emoteRoot, false);
            }
            //ホーム画面用のバンドル名
            var assetBundleName = EmoteResourceConfig.GetEmoteType2AssetBundleName(unitId);

            // The old unit's bundle name is released only when the unit changes, so the same
            // unit's bundle stays registered.
            if (!isSameUnit)
            {
                //古いユニットのバンドル名をクリアする
                UnitEmoteType2Manager.Instance.RemoveAssetBundleName(EmoteResourceConfig.GetEmoteType2AssetBundleName(oldUnitId));
            }
            // 今のユニットのバンドル名は保持する
            UnitEmoteType2Manager.Instance.SetSaveAssetBundleName(assetBundleName);

            // 後はデータを読み込ませる
            // アニメーションデータ(タイムライン[assetbundle])を読み込んでJson化した非同期データを場内で使いまわしてアニメーションと口パクを作る
            var assetName = EmoteResourceConfig.GetEmoteType2AssetName(unitId, variationNo, "mid");
            // The callback runs when loading ends; a newer InitializeEmotePlayer may have replaced
            // or destroyed the player by then.
            UnitEmoteType2Setting.CreateUnitInstance(unitId, assetName).LazyLoadTo(ret =>
            {
                // データ読み込みに失敗した場合立ち絵に変更
                if (null == ret)
                {
                    // On failure the stand image is shown, but emoteRoot stays inactive and
                    // hasLoadedCharacter stays false, so the arrival voice stays gated.
                    onLoadStandImage(unitInfo);
                    return;
                }
                //移動で戻ってきた時にぬるぽになったので追加
                if (emotePlayer == null) return;
                // Clears the stand image because the emote will be shown instead.
                onLoadStandImage(null);
                //　データを読み込みんで、エモータが作成出来たので、
                emotePlayer.Emote.LoadData(assetName, ret);
                var variationResourceViewSetting = ServerProvider.Model.Resource.GetUnitResourceViewSetting(unitId, variationNo);
                if (null != variationResourceViewSetting)
                {
                    var newCharaOffset = Vector3.zero;
                    // Offsets are stored in hundredths, so 250 becomes 2.5 local units.
                    newCharaOffset.x = variationResourceViewSetting.EmoteResourceOffsetX / 100f;
       
                    // Vertical offset, also in hundredths; without a view setting the player stays
                    // at the origin set when it was placed.
                    newCharaOffset.y = variationResourceViewSetting.EmoteResourceOffsetY / 100f;
                    emotePlayer.transform.localPosition = newCharaOffset;
                    // A positive EmoteScale sets the size; 0 or less uses the default scale.
                    if (0 < variationResourceViewSetting.EmoteScale)
                    {
                        // EmoteScale 80 gives 0.8 times the default; values up to 30 are raised to
                        // 30, giving at least 0.3.
                        float CharaSize = variationResourceViewSetting.EmoteScale;
                        if (CharaSize <= 0) CharaSize = 100;
                        else if (CharaSize <= 30) CharaSize = 30;
                        CharaSize /= 100;
                        // Bottom alignment keeps the character's feet in place as it is scaled.
                        emotePlayer.Emote.transformAlignment = EmotePlayer.TransformAlignment.BOTTOM;
                        emotePlayer.transform.localScale = new Vector3(
                            EmoteManager.PlayerDefaultScale.x * CharaSize,
                            EmoteManager.PlayerDefaultScale.y * CharaSize,
                            EmoteManager.PlayerDefaultScale.z * CharaSize);
                        // The touch-area parent is scaled like the character and corrected for the
                        // screen's aspect ratio.
                        _homeModel.TouchAreaParent.localScale = GetScreenRatioAdjust() * CharaSize * TouchAdjust;
                    }
                    else
                    {
                        // Default size; touch areas still get the screen-ratio correction.
                        emotePlayer.transform.localScale = EmoteManager.PlayerDefaultScale;
                        _homeModel.TouchAreaParent.localScale = GetScreenRatioAdjust() * TouchAdjust;
                    }
                }

                // Shown only after data, position and scale are applied.
                emoteRoot.gameObject.SetActive(true);
                // エモート情報ロードの後に
                ChangeWaitMotion();
                // 真顔に戻して開始
                SetFace(EmoteFaceType.Normal);
                // Slot3 gets the fixed home animation, alongside the other slots.
                emotePlayer.Emote.diffTimelineSlot3 = Config.EmoteAnimationConfig.GetHomeEmoteAnimationNameSlot3();
                // The touch-area parent is moved to the emote's world position before touch areas
                // are created under it.
                _homeModel.TouchAreaParent.position = emotePlayer.Emote.transform.position;

                // Rebuilds the touch areas with flag 1, matching the loaded emote.
                AddBodyTouchArea(home.CharacterUnitId, 1);


                // Set last, so PlayLoadVoice plays only if the state is already Ready; otherwise
                // the Ready subscription plays it later.
                hasLoadedCharacter = true;

                // エモート情報ロード完了後にボイスを再生する
                PlayLoadVoice();
                // メモリが食われて挿し替えが遅延する。ここでクリアしてしまおう
                UnitEmoteType2Manager.Instance.ClearCache();
            });
        }

        /// <summary>
        /// タッチエリア取得
        /// </summary>
        /// <param name="unitId"></param>
        /// <param name="IsEmote"></param>
        public void AddBodyTouchArea(long unitId, int IsEmote)
        {
            // Old areas are destroyed and one new area is made for each entry, sized and placed
            // from its W, H, X and Y.
            var data = ServerProvider.Model.Unit.GetBodyTouchArea(unitId, IsEmote);
            if (TouchAreas != null)
            {
                // Destroys the previous unit's areas so no stale hit areas remain.
                Array.ForEach(TouchAreas, it => GameObject.Destroy(it));
            }
            TouchAreas = new GameObject[data.Count];
            for (int i = 0; i < data.Count; i++)
            {
                // Each area is a copy of the template, activated because the template may be
                // inactive.
                TouchAreas[i] = GameObject.Instantiate(_homeModel.TouchAreaTemplate.gameObject);
                TouchAreas[i].SetActive(true);

                //指定した親の位置を設定
                TouchAreas[i].transform.SetParent(_homeModel.TouchAreaParent, true);
                //表示倍率の設定
                TouchAreas[i].transform.localScale = _homeModel.TouchAreaTemplate.transform.localScale;
                // Width and height come straight from the touch data, in the parent's local units.
                TouchAreas[i].GetComponent<RectTransform>().SetSize(new Vector2(data[i].W, data[i].H));
                // Position is local to TouchAreaParent, so it follows that parent's scale and
                // position.
                TouchAreas[i].transform.localPosition = new Vector2(data[i].X, data[i].Y);

                // Copied to a local so each click handler keeps its own entry; capturing the loop
                // variable i would share one variable across handlers.
                UnitBodyTouchEntity entity = data[i];

                // Only left clicks report the entry to the home model.
                TouchAreas[i].GetComponent<UnityEngine.UI.Image>()
                    .OnPointerClickAsObservable()
                    .Where(d => d.button == UnityEngine.EventSystems.PointerEventData.InputButton.Left)
                    .Subscribe(d =>
                    {
                        _homeModel.TouchCharacter(entity);
                    })
                    .AddTo(Disposables);
            }
        }

        /// <summary>
        /// On a 16:9 screen this returns (1, 1); on 2160x1080 the ratio is 2, so x = 1.778/2 ≈
        /// 0.889 and y = 0.5/0.5625 ≈ 0.889.
        /// </summary>
        private Vector2 GetScreenRatioAdjust()
        {
            var screenRatio = (float)Screen.width / (float)Screen.height;
            var yRatio = (float)Screen.height / (float)Screen.width;
            return new Vector2(DefaultScreenRatioWidth / screenRatio, yRatio / DefaultScreenRatioHeight);
        }
        /// <summary>
        /// Wraps the service's loader so it can be passed to StartCoroutine.
        /// </summary>
        private IEnumerator LoadHomeUnitVoice(long loadUnitId)
        {
            yield return HomeService.Instance.LoadHomeUnitVoice(loadUnitId);
        }

        /// <summary>
        /// Counts up with each Update and fires its Action when the total reaches the limit, then
        /// starts again from 0.
        /// </summary>
        private class Timer
        {
            private float time { get; set; }
            private float limit { get; }
            public Action Action { get; set; }

            public Timer(float limit)
            {
                this.time = 0;
                this.limit = limit;
            }

            public void Reset()
            {
                this.time = 0;
            }

            public void Update(float delta)
            {
                // With limit 5 and deltas of 2, totals go 2, 4, 6; it fires on the third update
                // and the extra 1 is dropped.
                if ((this.time += delta) < this.limit) return;
                this.Action?.Invoke();
                // Resets after invoking, so a slow frame fires the action once, not several times.
                this.time = 0;
            }
        }
    }
}
