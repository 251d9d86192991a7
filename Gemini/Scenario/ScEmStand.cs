/*
 * Shows a character in a scenario slot and drives small character effects through three scenario
 * commands. ScEmStand reads a unit id and variation number from a 13-character resource path.
 * Depending on the option data, it loads either an animated E-mote player or a static stand image
 * and plays a fade on it. It can then add an emotion icon, and in OnFinish it records the path on
 * the slot and plays a voice. ScEmYesNoAnimation moves a slot's E-mote player along a sine curve,
 * downward for "yes" and rightward otherwise, while ScFace changes the face of a character already
 * shown, using the same voice lookup as ScEmStand. Progress comes from ToNextState calls in
 * OnStart, load and fade callbacks, coroutines and OnFinish, and Preload and OnDead work on the
 * command loader's cache by asset name.
 */
using UnityEngine;
using System.Collections;
using System;
using Gemini.Config;
using Gemini.ScenarioEditor;
using Gemini.CameraEffect;
using UniRx;
using GeServerAgent.Model.Entity.ViewModel.Option;
using GeServerAgent.Model.Service;
using UnityEngine.UI;


namespace Gemini.Scenario
{
    /// <summary>
    /// Loading and fading finish in callbacks, so this command advances its state from OnStart, the
    /// loader's OnCompleted, WaitCoroutine and OnFinish rather than from OnExecute. The icon made
    /// in FadeCallback is owned by onDispose and removed only in Dispose.
    /// </summary>
    [ScenarioCommand(
            Category = "Character"
        , DisplayName = "E-mote Character Setting"
        , SimpleDescription = "E-moteキャラクターの表示設定"
    )]
    public class ScEmStand : ScenarioCommand, IPreloadable,IDisposable
    {
        /// <summary>
        /// Slot index; the same slot addresses the audio source, the slot character record, the
        /// E-mote player position and the sort order.
        /// </summary>
        [SerializeField, Tooltip("表示Slot(略：可)")]
        int slot = 0;

        /// <summary>
        /// Only a 13-character value is usable: the first 10 characters are read as the unit id and
        /// the last 2 as the variation number. OnFinish copies it into the slot's FileName, which
        /// later commands compare against.
        /// </summary>
        [SerializeField, Tooltip("キャラクターリソースID")]
        string emotePath;

        /// <summary>
        /// Parsed from emotePath; -1 marks a path that could not be parsed, and OnStart then skips
        /// all loading.
        /// </summary>
        long unitId;
        int variationNo;

        [SerializeField, Tooltip("エモーション(E-moteだと表情)")]
        string faceName;

        /// <summary>
        /// Passed to the stand loader's SetPosition or to the E-mote screen position calculation.
        /// </summary>
        [SerializeField, Tooltip("初期表示位置(略：可)"), ListAsEnum(typeof(ScenarioPositionWidthType))]
        string positionType;

        [SerializeField, Tooltip("初期位置からX座標にずらす値(略 : 可)")]
        float offsetX;

        [SerializeField, Tooltip("初期位置からY座標にずらす値(略 : 可)")]
        float offsetY;

        /// <summary>
        /// offsetX and offsetY with Y negated; only the E-mote path uses it, since SetStand passes
        /// a zero vector.
        /// </summary>
        Vector2 offset;

        /// <summary>
        /// Milliseconds from the script, turned into seconds in _calcFadeTime.
        /// </summary>
        [SerializeField, Tooltip("キャラクターのフェードイン時間(ミリ秒)(略 : 可)")]
        float fadeinTime = -1;

        float fadeTime;

        bool isReverse;

        string sortOrder;

        [SerializeField, Tooltip("ボイス再生を行うかどうか")]
        private string playVoice;
        private bool isPlayVoice;

        [SerializeField, Tooltip("エモーションアイコンの表示非表示")]
        private string visibleEmotionIcon;
        private bool isVisibleEmotionIcon;

        /// <summary>
        /// Subscription running WaitCoroutine after a fade; disposing it in OnFinish stops the wait
        /// so its ToNextState does not fire afterwards.
        /// </summary>
        IDisposable stream;

        RectTransform canvasRect;

        /// <summary>
        /// Set only once an emotion icon exists; Dispose runs it to destroy that icon.
        /// </summary>
        System.Action onDispose;

        GeServerAgent.Model.Entity.Define.EmoteFaceType faceType;

        /// <summary>
        /// Fade animations are created on first use and kept in these fields, so a second load
        /// callback on this command reuses the same animation object.
        /// </summary>
        StandCharacterFadeAnimation _standFadeAnim;

        EmoteCharacterFadeAnimation _emoteFadeAnim;

        /// <summary>
        /// Fade duration in seconds used by both the stand and the E-mote fade.
        /// </summary>
        float _calcFadeTime = -1;
        bool _isMatchUnitData = false;

        public ScEmStand() { }

        /// <summary>
        /// Builds the command from script arguments and derives every computed field here;
        /// InitializeConstructor repeats the same derivation for instances filled through
        /// serialized fields.
        /// </summary>
        public ScEmStand(int inSlot, string inCharacterPsb, string inFaceName, string inPositionType, float inOffsetX, float inOffsetY, float inFadeTime, string inReverse, string sortOrder, string playVoice,string visibleEmotionIcon)
        {
            this.slot = inSlot;
            this.emotePath = inCharacterPsb;

            // Example: "1234567890_01" has 13 characters, giving unitId 1234567890 from the first
            // ten and variationNo 1 from the last two; the character between them is not read. Any
            // other length sets both to -1.
            if (emotePath.Length == 13)
            {
                if (!long.TryParse(emotePath.Substring(0, 10), out unitId))
                {
                    unitId = -1;
                }

                if (!int.TryParse(emotePath.Substring(emotePath.Length - 2), out variationNo))
                {
                    variationNo = -1;
                }
            }
            else
            {
                unitId = -1;
                variationNo = -1;
            }

            // An empty face name becomes a fixed default face; null is kept, since it is not equal
            // to the empty string.
            this.faceName = inFaceName == "" ? "平常" : inFaceName;
            this.positionType = inPositionType;
            this.offsetX = inOffsetX;
            this.offsetY = inOffsetY;
            // Example: offsetX 40 and offsetY 30 give offset (40, -30).
            this.offset = new Vector2(this.offsetX, -this.offsetY);
            this.fadeTime = inFadeTime;
            this.fadeinTime = inFadeTime;
            _calcFadeTime = (fadeinTime < 0) ? 0.2f : fadeinTime / 1000f;
            this.isReverse = false;
            this.sortOrder = sortOrder == "" ? "front" : sortOrder;

            this.playVoice = playVoice;
            // Only the exact strings "on" and "visible" set these flags; any other text, null
            // included, leaves them false.
            this.isPlayVoice = playVoice == "on";
            this.visibleEmotionIcon = visibleEmotionIcon;
            this.isVisibleEmotionIcon = visibleEmotionIcon == "visible";
        }

        /// <summary>
        /// Derives the parsed ids, offset, flags and fade seconds from the serialized fields, which
        /// the parameterless constructor leaves at their declared defaults. Unlike the other
        /// constructor, it does not replace an empty faceName or sortOrder.
        /// </summary>
        public override void InitializeConstructor()
        {
            if (this.emotePath.Length == 13)
            {
                if (!long.TryParse(this.emotePath.Substring(0, 10), out unitId))
                {
                    unitId = -1;
                }

                if (!int.TryParse(this.emotePath.Substring(this.emotePath.Length - 2), out variationNo))
                {
                    variationNo = -1;
                }
            }
            else
            {
                unitId = -1;
                variationNo = -1;
            }

            this.offset = new Vector2(this.offsetX, -this.offsetY);
            this.isPlayVoice = playVoice == "on";
            this.isVisibleEmotionIcon = visibleEmotionIcon == "visible";
            // The script gives milliseconds; a negative value (the default -1) means 0.2 s. For
            // example 500 becomes 0.5 s. The parameterized constructor sets _calcFadeTime the same
            // way.
            _calcFadeTime = (fadeinTime < 0) ? 0.2f : fadeinTime / 1000f;
        }

        /// <summary>
        /// Unparsable ids, or a slot already showing this character, advance the state twice and
        /// return. Otherwise the state advances once here, and the rest comes from the loader, fade
        /// and coroutine callbacks.
        /// </summary>
        public override void OnStart(ScenarioMainModel model)
        {
            if (unitId < 0 || variationNo < 0)
            {
                ToNextState();
                ToNextState();
                return;
            }


            // Passes the slot and the unit id as text to the audio source manager, then stops the
            // slot's source if it is still playing before the new character appears.
            model.ScenarioAudioSourceManager.AddAudioSourceData(slot,string.Format("{0}",unitId));
            var source = model.ScenarioAudioSourceManager.FindAudioSource(slot);

            if(source.isPlaying)
            {
                source.Stop();
            }

            // スキップ時読み込みファイルがおなじならスキップ
            // 処理が途中で終わっている場合があるので両方チェック
            var info = model.CharacterSlotManager.GetSlotCharacter(slot);
            
            // FileName holds the emotePath written by an earlier command's OnFinish. If it
            // contains this path and a stand or E-mote object still exists, nothing is reloaded;
            // Contains is a substring test, so a longer stored name that includes this path also
            // matches.
            if(info.FileName.Contains(emotePath))
            {
                if( info.Stand != null 
                    || info.Emote != null)
                {
                    ToNextState();
                    ToNextState();
                    return;
                }
            }

            // Missing option data counts as E-mote enabled; only an explicit false setting falls
            // back to the static stand. Preload makes the same choice, so the preloaded asset
            // matches what is shown.
            var option = OptionService.Instance.OptionData;
            if (option == null)
            {
                SetEmote(model);
            }
            else if (option.IsEnabledEmoteAnimation)
            {
                SetEmote(model);
            }
            else
            {
                SetStand(model);
            }
            ToNextState();
        }

        /// <summary>
        /// Called from OnFinish after FileName has been set to emotePath, so the unit id is read
        /// back from this command's own path.
        /// </summary>
        void PlayVoice(ScenarioMainModel model)
        {
            if (!isPlayVoice) { return; }

            var path = model.CharacterSlotManager.GetSlotCharacter(slot).FileName;
            // Needs at least 11 characters, and the first 10 must parse as the unit id; otherwise
            // no voice plays.
            if(path.Length >= 11)
            {
                var unitId = 0L;
                if (long.TryParse(path.Substring(0, 10), out unitId))
                {
                    faceType = new ScenarioEmotionIconLoader(faceName).GetFaceType();
                    string voiceName = FaceTypeEx.GetVoiceName(faceType, unitId);
                    // When commandLoader.FullVoice is set and the unit id is positive, its
                    // sequence-numbered path plus ".mp3" is used. Otherwise the face-based name is
                    // cut to its first two path segments: "/a/b/c/" trims to "a/b/c" and becomes
                    // "a/b".
                    if (unitId > 0 && commandLoader.FullVoice != null)
                    {
                        voiceName = commandLoader.FullVoice.GetPathWithSequenceNumber(unitId) + ".mp3";
                    }
                    else if (!string.IsNullOrEmpty(voiceName))
                    {
                        var folder = voiceName.Trim('/').Split('/');
                        voiceName = folder[0] + "/" + folder[1];
                    }

                    if(!string.IsNullOrEmpty(voiceName))
                    {
                        // The player is addressed by the slot number as text.
                        model.ScenarioMainEmotePlayer.OnPlayVoice(
                            string.Format("{0}", slot)
                            , voiceName
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Static image path: the loader's OnCompleted places the image, sorts the slot and plays a
        /// fade whose callback continues into FadeCallback. The handler is assigned before
        /// LoadUnitStand is called.
        /// </summary>
        void SetStand(ScenarioMainModel model)
        {
            var standLoader = new ScenarioStandLoader(model,slot);
            standLoader.OnCompleted = () =>
            {
                // Stand images are placed by position type alone; offsetX and offsetY are not
                // applied here.
                standLoader.SetPosition(positionType, new Vector2(0, 0));
                Sort();
                var image = model.CharacterSlotManager.GetSlotCharacter(slot).Stand;

                // Without an image there is nothing to fade, so the state advances directly and
                // FadeCallback never runs.
                if (image == null)
                {
                    ToNextState();
                    return;
                }

                if (_standFadeAnim == null)
                {
                    _standFadeAnim = new StandCharacterFadeAnimation(image);
                }

                // toCol is opaque white and fromCol the same color at alpha 0. They are passed as
                // (toCol, fromCol), so, as in SetEmote, the first color given to PlayFadeAnimation
                // is the visible one and the second has alpha 0.
                Color toCol = Color.white;
                Color fromCol = toCol;
                fromCol.a = 0;

                // 前回スタンバイと同じ場合はスタンバイ色でスタート、スタンバイ情報がない場合は存在することが無い
                var slotCharacter = model.CharacterSlotManager.GetSlotCharacter(slot);
                // When the slot already holds a non-E-mote stand named "unitId_variationNo", for
                // example "1234567890_1", the visible color takes its alpha from the stand
                // material's color read through MonoSepiaMaterial.
                if (slotCharacter != null && !slotCharacter.IsEmote && slotCharacter.FileName == string.Format("{0}_{1}", unitId, variationNo))
                {
                    toCol.a = new MonoSepiaMaterial(slotCharacter.Stand.material).GetColor().a;
                }
                _standFadeAnim
                    .SetMainModel(model)
                    .PlayFadeAnimation(toCol, fromCol, _calcFadeTime,() => FadeCallback(model));
            };

            standLoader.LoadUnitStand(unitId, variationNo);
        }

        /// <summary>
        /// Runs when either fade ends. The icon is added only to a stand, not to an E-mote
        /// character, and only if the face maps to an icon name; then WaitCoroutine holds the
        /// command for 0.2 s before advancing. Being async void, it is not awaited by the fade.
        /// </summary>
        async void FadeCallback(ScenarioMainModel model)
        {
            // 表情アイコン
            if (isVisibleEmotionIcon)
            {
                var standInfo = model.CharacterSlotManager.GetSlotCharacter(slot);
                if (!standInfo.IsEmote && standInfo.Stand != null)
                {
                    faceType = new ScenarioEmotionIconLoader(faceName).GetFaceType();
                    if (!string.IsNullOrEmpty(FaceTypeEx.GetEmotionIconName(faceType)))
                    {
                        var icon = await new ScenarioEmotionIconLoader(faceName)
                            .SetCommandLoader(commandLoader)
                            .CreateEmotionIcon(standInfo.Stand.rectTransform, new Vector2(100, 100));

                        // The icon sits 250 units left of the stand's origin and 0.35 of its
                        // height up; for a stand 1000 high, localPosition is (-250, 350, 0).
                        icon.rectTransform.localPosition =
                              Vector3.left * 250
                            + standInfo.Stand.rectTransform.sizeDelta.y * 0.35f * Vector3.up;

                        // The icon is destroyed by Dispose, not by OnFinish, so it stays visible
                        // after this command ends.
                        onDispose = () =>
                        {
                            if (icon != null && icon.gameObject != null)
                            {
                                GameObject.Destroy(icon.gameObject);
                            }
                        };
                    }
                }
            }
            // The micro-coroutine subscription is kept in stream so OnFinish can cancel the wait.
            stream = Observable.FromMicroCoroutine(_ => WaitCoroutine(model))
                .Subscribe(_ => { });
        }

        /// <summary>
        /// Adds scenario time deltas until 0.2 s pass, then advances the state. A skip ends the
        /// wait early but still advances, while a destroyed command or missing model exits without
        /// advancing. Example: with deltas of 0.1 the loop runs twice.
        /// </summary>
        System.Collections.IEnumerator WaitCoroutine(ScenarioMainModel model)
        {
            float timer = 0f;
            while (timer < 0.2f)
            {
                if (this == null || model == null) { yield break; };
                if (model.IsSkip) { break; };
                timer += TimeNode.Scenario.Delta;
                yield return null;
            }

            ToNextState();
        }
        /// <summary>
        /// Animated path: OnCompleted positions the slot's E-mote player, sorts the slot and
        /// matches the color to the camera filter. It then schedules the fade for the next frame
        /// and advances the state at once, without waiting for the fade.
        /// </summary>
        private void SetEmote(ScenarioMainModel model)
        {
            canvasRect = model.ScenarioCanvas.transform as RectTransform;

            // 読み込み
            var emoteLoader = new ScenarioEmoteLoader(model);
            emoteLoader.OnCompleted = () =>
            {
                // The position comes from the position type, the canvas rect and offset, whose Y
                // is already negated.
                var pos = new ScenarioScreenToWorldPosition(model).CalcPosition(positionType, canvasRect, offset);

                model.ScenarioMainEmotePlayer
                    .SetEmotePlayerLocalPosition(slot, pos);

                Sort();

                var emote = model.CharacterSlotManager.GetSlotCharacter(slot).Emote;

                if (emote == null)
                {
                    ToNextState();
                    return;
                }

                if (_emoteFadeAnim == null)
                {
                    _emoteFadeAnim = new EmoteCharacterFadeAnimation(emote);
                }

                // The visible color follows the UI camera's post effect. Sepia uses white times
                // the sepia tint and monochrome uses plain white, both with grayscale 1; any other
                // filter keeps the emote's main color and sets grayscale to 0.
                Color fromCol = emote.mainColor;
                if (model.UICamera.GetComponent<PostEffect>().FilterName == ScenarioFilterEffectType.sepia.ToString())
                {
                    fromCol = ScenarioColorTypeEx.GetColor(ScenarioColorType.white) * ScenarioColorEffect.GetSepia();
                    emote.grayscale = 1f;
                }
                else if (model.UICamera.GetComponent<PostEffect>().FilterName == ScenarioFilterEffectType.monochrome.ToString())
                {
                    fromCol = ScenarioColorTypeEx.GetColor(ScenarioColorType.white);
                    emote.grayscale = 1f;
                }
                else
                {
                    emote.grayscale = 0f;
                }

                // After these lines, fromCol is the chosen color at alpha 1 and toCol the same
                // color at alpha 0.
                Color toCol = fromCol;
                toCol.a = 0;

                fromCol.a = 1;

                IDisposable loadStream = null;

                // The fade starts one frame later. loadStream is assigned before the delayed
                // callback runs, so the callback can dispose its own subscription.
                loadStream = Observable.Return(Unit.Default).DelayFrame(1).Subscribe(_ =>
                {
                    _emoteFadeAnim
                    .SetMainModel(model)
                    .PlayFadeAnimation(fromCol, toCol, _calcFadeTime, () => FadeCallback(model));

                    loadStream?.Dispose();
                    loadStream = null;
                });

                // This advance does not wait for the fade; FadeCallback later starts
                // WaitCoroutine, which advances again.
                ToNextState();
            };

            emoteLoader.Load(slot, unitId, variationNo);
        }

        /// <summary>
        /// Nothing happens per frame; progress comes only from the callbacks and the coroutine.
        /// </summary>
        public override void OnExecute(ScenarioMainModel model, float delta)
        {
        }

        /// <summary>
        /// Records emotePath as the slot's FileName, with null stored as empty, so later commands
        /// can detect the same character. It then applies faceName as the E-mote's main timeline
        /// label, plays the voice, cancels a pending WaitCoroutine and advances.
        /// </summary>
        public override void OnFinish(ScenarioMainModel model)
        {
            var slotInfo = model.CharacterSlotManager.GetSlotCharacter(slot);

            slotInfo.FileName = emotePath ?? "";

            var emote = slotInfo.Emote;

            if( emote != null )
            {
                emote.mainTimelineLabel = faceName;
            }

            // Must follow the FileName assignment, since PlayVoice reads the unit id from it.
            PlayVoice(model);

            // 説明キャラのストリームが終了してない場合
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }

            ToNextState();
        }

        /// <summary>
        /// Reorders slot characters through CharacterSortOrder with the ScEmStand list; returns
        /// without sorting when the command loader or its main model is not set.
        /// </summary>
        void Sort()
        {
            if (commandLoader == null || commandLoader.ScenarioMainModel == null)
            {
                return;
            }

            CharacterSortOrder sortOrder = new CharacterSortOrder(commandLoader.ScenarioMainModel);
            sortOrder.Sort(slot, CharacterSortOrder.listScEmStand);
        }

        /// <summary>
        /// Fills the cache with the asset this command will show, chosen by the same option test as
        /// OnStart. When icons are visible it also loads the emotion icon image, in either mode.
        /// </summary>
        public async System.Threading.Tasks.Task Preload()
        {
            var option = OptionService.Instance.OptionData;
            if (option == null)
            {
                await PreloadEmote();
            }
            else if (option.IsEnabledEmoteAnimation)
            {
                await PreloadEmote();
            }
            else
            {
                await PreloadImage(UnitStandImageSetting.CreateInstance(unitId, variationNo));
            }

            if (isVisibleEmotionIcon)
            {
                await PreloadImage(new ScenarioEmotionIconLoader(faceName).GetEmotionImageSetting());
            }
        }

        /// <summary>
        /// Registers the image under its asset name path with the flag false; the lambda supplies
        /// the load that PreloadCacheData may run.
        /// </summary>
        async System.Threading.Tasks.Task PreloadImage(ImageSettingBase imageSettingBase)
        {
            var assetName = imageSettingBase.GetAssetNamePath();
            await commandLoader.PreloadCacheData(
                assetName,
                false,
                async () =>
                {
                    return await PreloadImageData(imageSettingBase);
                }
            );
        }

        /// <summary>
        /// Uses the type-2 emote asset name as the cache key with the flag true, the same key and
        /// isEmote value OnDead passes to GetCacheData.
        /// </summary>
        async System.Threading.Tasks.Task PreloadEmote()
        {
            var assetName = EmoteResourceConfig.GetEmoteType2AssetName(unitId, variationNo);
            var emoteSetting = UnitEmoteType2Setting.CreateUnitInstance(unitId, assetName);

            await commandLoader.PreloadCacheData(
                assetName,
                true,
                async () =>
                {
                    return await PreloadEmoteData(emoteSetting);
                }
            );
        }


        /// <summary>
        /// Calls SudCount on cache entries looked up by the asset names Preload builds; entries
        /// that are not found are skipped by the null-conditional calls. Here a missing option
        /// takes the stand branch.
        /// </summary>
        public override void OnDead(ScenarioMainModel model)
        {
            var option = OptionService.Instance.OptionData;
            if (option != null && option.IsEnabledEmoteAnimation)
            {
                var emoteAssetName = EmoteResourceConfig.GetEmoteType2AssetName(unitId, variationNo);
                var emoteCacheData = commandLoader.GetCacheData(
                                                                emoteAssetName,
                                                                isEmote: true);
                emoteCacheData?.SudCount();
            }
            else
            {
                var  standAssetName = UnitStandImageSetting.CreateInstance(unitId, variationNo).GetAssetNamePath();
                var standCacheData = commandLoader.GetCacheData(standAssetName);
                standCacheData?.SudCount();

                if (isVisibleEmotionIcon)
                {
                    var emotionAssetName = new ScenarioEmotionIconLoader(faceName).GetEmotionImageSetting().GetAssetNamePath();
                    var emotionCacheData = commandLoader.GetCacheData(emotionAssetName);
                    emotionCacheData?.SudCount();
                }
            }
        }

        /// <summary>
        /// Both wrappers only await the setting's own load and return its result as object for the
        /// cache.
        /// </summary>
        async System.Threading.Tasks.Task<object> PreloadImageData(ImageSettingBase imageSettingBase)
        {
            return await imageSettingBase.Load();
        }

        async System.Threading.Tasks.Task<object> PreloadEmoteData(UnitEmoteType2Setting emoteSetting)
        {
            return await emoteSetting.LoadTo();
        }
        /// <summary>
        /// Runs the icon cleanup at most once; if no icon was created it does nothing.
        /// </summary>
        public void Dispose()
        {
            if(onDispose != null)
            {
                onDispose();
                onDispose = null;
            }
        }
    }

    /// <summary>
    /// Moves a slot's E-mote player away from its current position by moveValue and back over
    /// mainTime seconds, downward for motion "yes" and rightward for any other name.
    /// </summary>
    public class ScEmYesNoAnimation : ScenarioCommand
    {
        [SerializeField]
        private string motionName;

        [SerializeField, Tooltip("キャラクターSlot(略 : 可)")]
        private int slot = 0;

        [SerializeField, Tooltip("アニメーション時間(略 : 可)")]
        private float moveTime = 0;
        /// <summary>
        /// moveTime divided by 1000; 0 by default, which PosCurve handles as an already finished
        /// curve.
        /// </summary>
        private float mainTime;

        [SerializeField, Tooltip("移動量(略 : 可)")]
        private float moveValue = 0;

        IDisposable stream;

        public ScEmYesNoAnimation() { }

        public ScEmYesNoAnimation(string inMotionName, int inSlot, float inMoveTime, float inMoveValue)
        {
            this.motionName = inMotionName;
            this.slot = inSlot;
            this.moveTime = inMoveTime;
            this.mainTime = moveTime / 1000;
            this.moveValue = inMoveValue;
        }

        public override void InitializeConstructor()
        {
            this.mainTime = moveTime / 1000;
        }

        /// <summary>
        /// Each call recomputes the target, but only the first call, while stream is null, starts
        /// the animation; fromPos is read from the player at that moment.
        /// </summary>
        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            var canvasRect = model.ScenarioCanvas.transform as RectTransform;

            var parentWidth = canvasRect.rect.width;
            var parentHeight = canvasRect.rect.height;

            // Scaling by these rates makes parentWidth and parentHeight equal
            // ScenarioUtil.ScreenWidth and ScreenHeight. Example: a canvas 1280 wide with a screen
            // width of 1920 gives rate 1.5, width 1920 and half width 960.
            var widthRate = ScenarioUtil.ScreenWidth / parentWidth;
            var heightRate = ScenarioUtil.ScreenHeight / parentHeight;

            parentWidth *= widthRate;
            parentHeight *= heightRate;

            var parentHalfWidth = parentWidth / 2f;
            var parentHalfHeight = parentHeight / 2f;

            var targetLocalPos = new Vector3(0, 0, 0);

            if (motionName == "yes")
            {
                targetLocalPos.y -= moveValue;
            }
            else
            {
                targetLocalPos.x += moveValue;
            }

            // The moved target becomes a screen point around the canvas centre, then a world point
            // on the canvas plane through the main camera. z is zeroed, and the result is added to
            // fromPos as the peak position.
            var canvasXYPos = new Vector2(targetLocalPos.x + canvasRect.position.x + parentHalfWidth,
                                         targetLocalPos.y + canvasRect.position.y + parentHalfHeight);
            var localPoint = new Vector3(0, 0, 0);
            RectTransformUtility.ScreenPointToWorldPointInRectangle(canvasRect, canvasXYPos, Camera.main, out localPoint);
            localPoint.z = 0;

            Vector3 fromPos = model.ScenarioMainEmotePlayer.EmotePlayer(slot).transform.localPosition;
            Vector3 toPos = localPoint + fromPos;

            if (stream == null)
            {
                // CurveAnimation gets a setter for the player's local position, PosCurve as the
                // curve, the duration and ToNextState as the callback.
                stream = Observable.FromCoroutine(_ =>
                {
                    return ScenarioUtil.CurveAnimation<Vector3>(
                        vec3 =>
                        {
                            model.ScenarioMainEmotePlayer.EmotePlayer(slot).transform.localPosition = vec3;
                        }, t =>
                        {
                            return PosCurve(fromPos, toPos, t);
                        }, mainTime, ToNextState, model);
                }).Subscribe(_ => { });
            }
        }

        /// <summary>
        /// Disposing stream stops the curve animation if it is still running, before advancing.
        /// </summary>
        public override void OnFinish(ScenarioMainModel model)
        {
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
            ToNextState();
        }

        /// <summary>
        /// Maps t to sin(2π·t/mainTime), which is 0 at the start, 1 at a quarter of the time and 0
        /// at half. Vector3.Lerp clamps to 0..1, so the negative second half leaves the player at
        /// fromPos. Example: mainTime 0.4 and t 0.1 give rate 0.25, curve 1 and the full toPos.
        /// </summary>
        private Vector3 PosCurve(Vector3 fromPos, Vector3 toPos, float t)
        {
            // Float division by zero does not throw, so the catch never runs. A mainTime of 0
            // keeps rate at 1.
            var rate = 1f;
            try
            {
                rate = mainTime > 0 ? t / mainTime : 1f;
            }
            catch (DivideByZeroException)
            {
                // do nothing
            }

            float curveValue = Mathf.Sin((Mathf.PI) * rate * 2);
            return Vector3.Lerp(fromPos, toPos, curveValue);
        }
    }

    /// <summary>
    /// Changes a character already in a slot: on an E-mote it sets the main timeline label to the
    /// face name, and on a stand it can add an emotion icon. In both cases it can stop the current
    /// voice and play a new one, and the icon lives until Dispose.
    /// </summary>
    [ScenarioCommand(
        Category = "Character",
        DisplayName = "Face Setting",
        SimpleDescription = "E-moteの表情 立ち絵のエモーションアイコン設定")]
    public class ScFace : ScenarioCommand,IPreloadable,IDisposable
    {
        [SerializeField, Tooltip("対象E-moteSlot番号")]
        private int slot;

        [SerializeField, Tooltip("表情名")]
        private string faceName;
        
        [SerializeField, Tooltip("ボイス再生を行うかどうか")]
        private string playVoice;
        private bool isPlayVoice;

        [SerializeField, Tooltip("エモーションアイコンの表示非表示"), ListAsEnum(typeof(ScenarioSystemValueOnOffType))]
        private string visibleEmotionIcon;
        private bool isVisibleEmotionIcon;

        GeServerAgent.Model.Entity.Define.EmoteFaceType faceType;

        System.Action onDispose;

        public ScFace() { }
         
        public ScFace(int slot,string faceName, string playVoice, string visibleEmotionIcon)
        {
            this.slot = slot;
            this.faceName = faceName;
            this.playVoice = playVoice;
            this.isPlayVoice = playVoice == "on";
            this.visibleEmotionIcon = visibleEmotionIcon;
            this.isVisibleEmotionIcon = visibleEmotionIcon == "visible";
        }

        public override void InitializeConstructor()
        {
            this.isPlayVoice = playVoice == "on";
            this.isVisibleEmotionIcon = visibleEmotionIcon == "visible";
        }

        /// <summary>
        /// Only the icon image is preloaded, and only when a face name is set and icons are
        /// visible.
        /// </summary>
        public async System.Threading.Tasks.Task Preload()
        {
            if (string.IsNullOrEmpty(faceName) || !isVisibleEmotionIcon)
            {
                return;
            }

            await new ScenarioEmotionIconLoader(faceName).Preload();
        }

        /// <summary>
        /// The local task runs synchronously up to its first await, then OnStart advances the state
        /// without waiting, and the task advances again when it ends. On the E-mote, empty-slot and
        /// voice-only paths there is no await, so the task's ToNextState runs first.
        /// </summary>
        public override void OnStart(ScenarioMainModel model)
        {
            async System.Threading.Tasks.Task task()
            {
                var loader = new ScenarioEmotionIconLoader(faceName);
                faceType = loader.GetFaceType();

                // スタンイベントの場合
                var character = model.CharacterSlotManager.GetSlotCharacter(slot);
                // A slot with neither a stand nor an E-mote has nothing to change, so the task
                // advances and skips the voice as well.
                if(character.Stand == null && character.Emote == null)
                {
                    ToNextState();
                    return;
                }

                // E-moteイベントの場合
                if (character.IsEmote)
                {
                    character.Emote.mainTimelineLabel = faceName;
                }
                // スタンイベントの場合
                else if(isVisibleEmotionIcon 
                            && !string.IsNullOrEmpty(FaceTypeEx.GetEmotionIconName(faceType)))
                {
                    var icon = await loader.CreateEmotionIcon(
                        character.Stand?.rectTransform,
                        new Vector2(100, 100)
                        );

                   // Same placement as ScEmStand: 250 units left and 0.35 of the stand height up.
                   icon.rectTransform.localPosition =
                              Vector3.left * 250
                            + character.Stand.rectTransform.sizeDelta.y * 0.35f * Vector3.up;

                    onDispose = () =>
                    {
                        if(icon != null && icon.gameObject != null)
                        {
                            GameObject.Destroy(icon.gameObject);
                        }
                    };
                }

                if(isPlayVoice)
                {
                    var slotInfoPath = character.FileName;

                    if (slotInfoPath.Length >= 11)
                    {
                        var unitId = 0L;
                        if (long.TryParse(slotInfoPath.Substring(0, 10), out unitId))
                        {
                            // Any playing voice is stopped before the new name is chosen; the name
                            // rules match ScEmStand.PlayVoice.
                            SingletonMonoBehaviour<Gemini.Resource.Sound.VoiceManager>.Instance.StopVoice();

                            string voiceName = FaceTypeEx.GetVoiceName(faceType, unitId);
                            if (unitId > 0 && commandLoader.FullVoice != null)
                            {
                                voiceName = commandLoader.FullVoice.GetPathWithSequenceNumber(unitId) + ".mp3";
                            }
                            else if(!string.IsNullOrEmpty(voiceName))
                            {
                                var folder = voiceName.Trim('/').Split('/');
                                voiceName = folder[0] + "/" + folder[1];
                            }

                            if(!string.IsNullOrEmpty(voiceName))
                            {
                                model.ScenarioMainEmotePlayer.OnPlayVoice(
                                    string.Format("{0}", slot)
                                    , voiceName
                                );
                            }
                        }
                    }
                }

                ToNextState();
            }

            task();

            ToNextState();

        }

        public override void OnExecute(ScenarioMainModel model, float delta)
        {
        }

        /// <summary>
        /// Only advances; the icon is left for Dispose to remove.
        /// </summary>
        public override void OnFinish(ScenarioMainModel model)
        {
            ToNextState();
        }

        /// <summary>
        /// Destroys the icon at most once, as ScEmStand.Dispose does.
        /// </summary>
        public void Dispose()
        {
            if (onDispose != null)
            {
                onDispose();
                onDispose = null;
            }
        }
    }
}
