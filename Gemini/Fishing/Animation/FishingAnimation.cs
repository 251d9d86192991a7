/*
 * Drives a fishing cut-scene: a Spine angler (plus an optional second "sub" angler for paired
 * units), a float with ripples, a silhouette fish, decorative wandering sub-fish, a balloon,
 * voices and looping sound effects. PlayFishingAnimation is a per-frame coroutine that looks up
 * the FishingAnimInfo for the current FishingStatus and calls its OnInitialize once, then its
 * OnUpdate each frame with the seconds since that phase began. SetAnimation rebuilds these
 * handlers on every run, and the handlers and completion methods (OnCompStart, OnCompWait,
 * OnCompBattle, OnCompFinish, OnCompFishing) move the status and toggle callState. HitSeafood,
 * Cancel and isHitClickAfter are the outside hooks that steer the battle phase. OnCompFishing ends
 * the run, after which OnCompleted receives FishingResult.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Resource;
using Gemini.Resource.Sound;
using static Gemini.Util;
using GeServerAgent.Utility;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Fishing;
using GeServerAgent.Model.Service;
using Spine;
using Spine.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using AnimationState = Spine.AnimationState;
using FishingStatus = Gemini.FishingStatus;
using Image = UnityEngine.UI.Image;

namespace Gemini.Fishing.Animation
{
    public class FishingAnimation
    {
        /// <summary>
        /// Treasure box shown for a gacha-ticket catch; it stays null until HitSeafood supplies
        /// one, and only the first supplied box is kept.
        /// </summary>
        private BoxGachaReseltAnimation treasureBox;
        /// <summary>
        /// UI camera source used to place the treasure box; it is set together with treasureBox in
        /// HitSeafood.
        /// </summary>
        private SceneModel sceneModel;

        /// <summary>
        /// Looping idle motion name; it is also the sub angler's motion for the Wait status and the
        /// pose both anglers return to after a run.
        /// </summary>
        private const string waitAnimationName = "stand";

        /// <summary>
        /// Per-status pair of callbacks: OnInitialize runs on the first frame of a phase and must
        /// call ToNextCallState, and OnUpdate then runs every frame until a completion method
        /// changes the status.
        /// </summary>
        public class FishingAnimInfo
        {
            public Action OnInitialize { get; set; }

            /// <param name="time">経過時間</param>
            public Action<float> OnUpdate { get; set; }
        }
        /// <summary>
        /// Handlers keyed by status; SetAnimation refills it at the start of each run and
        /// OnCompFishing empties it, so the loop does nothing between runs.
        /// </summary>
        private Dictionary<FishingStatus, FishingAnimInfo> animation                   = new Dictionary<FishingStatus, FishingAnimInfo>();
        /// <summary>
        /// Current phase; it also picks the Spine motion names, because GetSpineAnimationName
        /// indexes the motion arrays with its integer value.
        /// </summary>
        FishingStatus                                      fishingState                = FishingStatus.Start;


        /// <summary>
        /// Two-step cycle for each phase: Initialize runs once, then Update runs until the status
        /// changes.
        /// </summary>
        public enum CallStatus
        {
            Initialize,
            Update,
        }

        /// <summary>
        /// Toggled only through ToNextCallState, which OnInitialize and every status change both
        /// call; the two calls per phase keep it aligned with fishingState.
        /// </summary>
        private CallStatus    callState = CallStatus.Initialize;
        private FishingMainPanel _fishing;

        /// <summary>
        /// Read-only view of the current phase for outside callers.
        /// </summary>
        public  FishingStatus     FishingStatus                                    { get { return fishingState; } }
        /// <summary>
        /// Main Spine angler, a clone made by SetAngler; PlayFishingAnimation idles until it is
        /// set.
        /// </summary>
        public  SkeletonAnimation Angler                                           { get; set; }
        /// <summary>
        /// Second Spine unit of a paired unit, or null for a single unit; every sub-motion branch
        /// checks it.
        /// </summary>
        public  SkeletonAnimation SubAngler                                        { get; set; }
        public  Action            OnClickFishing                                   { get; set; }
        public  Action            OnFailed                                         { get; set; }
        /// <summary>
        /// Invoked once with FishingResult when PlayFishingAnimation leaves its loop, then cleared,
        /// so it must be assigned anew before each run.
        /// </summary>
        public  Action<FishingResultEntity> OnCompleted                              { get; set; }
        public  Action            OnClickPlayFishing                               { get; set; }
        /// <summary>
        /// Only isCompleteGachaTicketMotion starts as true here; isCompleted starts false. The true
        /// value lets the first Finish update start the ticket motion, and OnCompFishing sets it
        /// back to true.
        /// </summary>
        private bool              isCompleted, isCompleteGachaTicketMotion = true;
        private bool              isPlaying;
        public  bool              IsPlaying                                        { get { return isPlaying; } }
        /// <summary>
        /// One-shot action that HitSeafood stores; whichever of the Battle update or the
        /// Success/Failure voice completion sees it first runs it and clears it.
        /// </summary>
        public Action isPlayedVoiceAction;
        /// <summary>
        /// Catch data for the current run, assigned inside HitSeafood's deferred action; a null
        /// value makes OnCompFinish choose failure.
        /// </summary>
        public FishingResultEntity FishingResult { get; set; }
        /// <summary>
        /// Request to abandon a unit load in progress; IsKeepGoing reads and clears it.
        /// </summary>
        public bool IsChangeSceneFlag { get; set; }

        /// <summary>
        /// Status seen on the previous balloon update; it starts null so the first call always
        /// positions the balloon.
        /// </summary>
        private FishingStatus? prevStatus;

        #region 魚のマーカー

        /// <summary>
        /// 魚の数
        /// </summary>
        private int fishMax = 8;

        /// <summary>
        /// 移動可能範囲
        /// </summary>
        public float moveLimitDistance = 0.3f;
        /// <summary>
        /// 初期で加算される力の最小値
        /// </summary>
        public float powerMin = 2;
        /// <summary>
        /// 初期で加算される力の最大値
        /// </summary>
        public float powerMax = 5;
        /// <summary>
        /// 徐々に減衰する値の最小値
        /// </summary>
        public float decayMin = 0.96f;
        /// <summary>
        /// 徐々に減衰する値の最大値
        /// </summary>
        public float decayMax = 0.99f;
        /// <summary>
        /// 協調移動の強さ
        /// </summary>
        public float movePower = 3;
        /// <summary>
        /// 遷移時間最小値
        /// </summary>
        public float changeTimeMin = 1;
        /// <summary>
        /// 遷移時間最大値
        /// </summary>
        public float changeTimeMax = 2;

        /// <summary>
        /// すべてのオブジェクトの位置を上下に動かすため用のパラメーター
        /// </summary>
        private float allCurrentPosY = -0.3f;

        /// <summary>
        /// Landing point of the float. Its starting value equals what PlayStartRippleAnimation
        /// computes: startPos (0.3, 0.7) gives operationPos (2.3, 0.7), toweenPos (-1.1, 1.9) and
        /// then (-1.5 - 1.1, -2.5 - 0.3) = (-2.6, -2.8).
        /// </summary>
        private Vector3 rippleEndPos = new Vector3(-2.6f, -2.8f);

        /// <summary>
        /// Decorative fish created in the constructor and moved by PlaySubFishAnimation.
        /// </summary>
        List<Image> subFishList =  new List<Image>();
        #endregion

        #region AudioSource

        /// <summary>
        /// Looping sound controllers started in the Battle phase; StopLoopSe stops and forgets all
        /// of them.
        /// </summary>
        readonly List<ISoundController> loopSeControllers   = new List<ISoundController>();
        /// <summary>
        /// Upper bound in seconds of the window in which the Start balloon pulses; the window opens
        /// at 6 seconds.
        /// </summary>
        public readonly float BalloonAnimationStartLimit = 12;

        #endregion
        #region マスターデータ

        /// <summary>
        /// Main angler motion per status, indexed by the status's integer value, so the enum must
        /// stay within these seven entries in this order.
        /// </summary>
        private string[] fishingMotion =
            {"fishing_start", "fishing_wait", "fishing_battle", "fishing_finish", "feeling_up", "feeling_down", "discovery"};

        /// <summary>
        /// Sub angler motion per status, indexed the same way; "item" entries play once and then
        /// fall back to the idle motion through OnCompleteSubMotion.
        /// </summary>
        private string[] fishingSubMotion = {"item", "stand", "item", "item", "feeling_up", "feeling_down", "discovery"};

        #endregion

        long   unitId;
        int    variationNumber;
        /// <summary>
        /// Set from outside while in Battle; once the battle timeout is reached it holds the phase
        /// open instead of ending it as a miss. OnCompFishing clears it.
        /// </summary>
        public bool isHitClickAfter = false;

        /// <summary>
        /// Builds the scene objects once from the panel's FishImage template: a hidden main fish
        /// and fishMax half-transparent black sub-fish, all parented to the animation panel.
        /// </summary>
        public FishingAnimation(FishingMainPanel panel)
        {
            _fishing = panel;
            mainFish = Object.Instantiate(_fishing.FishImage);
            mainFish.name = "Clone Main Fish";
            mainFish.transform.SetParent(_fishing.FishingAnimationPanel.transform);
            // Fully transparent until the Wait phase fades it in.
            mainFish.color = new Color(0f, 0f, 0f, 0f);
            // With the starting rippleEndPos of (-2.6, -2.8) this puts the main fish at (0.4,
            // -2.8).
            mainFish.transform.position = rippleEndPos + new Vector3(3f, 0f, 0f);
            mainFish.transform.localScale = GetLocalScale(false);

            for (int i = 0; i < fishMax; i++)
            {
                int no = i;
                Image subFish = Object.Instantiate(_fishing.FishImage);

                subFish.name = string.Format("Clone Fish No.{0}", no);
                subFishList.Add(subFish);
                subFish.transform.SetParent(_fishing.FishingAnimationPanel.transform);
                subFish.color = new Color(0f, 0f, 0f, 0.5f);
                // Random scatter around the origin: the factor lies in [-0.45, 0.45], so at -0.45
                // the fish starts at (1.17, 1.26).
                subFish.transform.position = rippleEndPos * (UnityEngine.Random.Range(-1.5f, 1.5f) * 0.3f);
                subFish.transform.localScale = GetLocalScale(false);
                if (!subFish.gameObject.activeSelf)
                {
                    subFish.gameObject.SetActive(true);
                }
            }

            // The caught-item image starts at a random multiple, between -2 and 2, of a fixed
            // offset near the landing point.
            _fishing.FishImage.transform.position =
                (new Vector3(-2.6f, -2.5f, 0) + new Vector3(-0.1f, -0.01f, 0f)) * UnityEngine.Random.Range(-2f, 2f);
            // The template's sprite is kept because HitSeafood later replaces FishImage.sprite
            // with the item image, while the main fish must keep the fish silhouette.
            cacheSprite = _fishing.FishImage.sprite;
        }

        private Sprite       cacheSprite;
        private IDisposable  fishStream;
        private Image        mainFish;
        private bool         isPlayingStartRippleAnimation = false, isPlayingFinishRippleAnimation = false;

        /// <summary>
        /// Resets the phase machine to Start/Initialize and rebuilds the handlers before
        /// PlayFishingAnimation starts looping; timeScale is restored in case a start ripple was
        /// cut short while the angler ran at 0.65.
        /// </summary>
        void Initialize()
        {
            isCompleted = false;
            fishingState = FishingStatus.Start;
            callState = CallStatus.Initialize;
            SetAnimation();
            Angler.timeScale = 1.0f;
            if (SubAngler != null)
            {
                SubAngler.timeScale = 1.0f;
            }
        }

        private IDisposable seSplashStream;
        private IDisposable seReelStream;

        #region スキル関連

        /// <summary>
        /// ユニットデータ読み込み
        /// </summary>
        /// <param name="unitId"></param>
        public async Task LoadUnitDataAsync(long unitId, int variationNumber, Action<SkeletonAnimation, bool> callBack = null)
        {
            if (Angler != null)
            {
                // The clone's skeleton data is cleared before its object is destroyed; the Angler
                // references are not set to null here because the loaders overwrite them.
                Angler.skeletonDataAsset.Clear();
                Object.Destroy(Angler.gameObject);
            }

            if (SubAngler != null)
            {
                SubAngler.skeletonDataAsset.Clear();
                Object.Destroy(SubAngler.gameObject);
            }

            this.unitId = unitId;
            this.variationNumber = variationNumber;

            if (UnitService.Instance.IsTwoForOneUnit(unitId))
            {
                await LoadUnitsData(callBack);
                return;
            }

            await LoadUnitData(callBack);
        }

        float waitingVoiceLength;
        /// <summary>
        /// Preloads the unit's waiting voice only to learn its length, which GetRandomWaitTime uses
        /// as the upper bound of the random wait.
        /// </summary>
        async private Task SetVoice()
        {
            var waitingVoiceClip = await VoiceSetting.CreateInstance(unitId.ToString(), VoiceType.Fish_Wait).Preload();
            if (waitingVoiceClip != null)
            {
                // Waits until the clip's load state leaves Unloaded, so that length is read after
                // loading has started or finished.
                await new WaitWhile(() => waitingVoiceClip.loadState == AudioDataLoadState.Unloaded);
                waitingVoiceLength = waitingVoiceClip.length;
            }
            else
            {
                waitingVoiceLength = 0;
            }
        }

        /// <summary>
        /// Consumes a pending scene-change request: it returns false once and clears the flag, so
        /// only the current load is abandoned.
        /// </summary>
        bool IsKeepGoing()
        {
            if (IsChangeSceneFlag)
            {
                IsChangeSceneFlag = false;
                return false;
            }

            return true;
        }
        /// <summary>
        /// ユニットデータ読み込み
        /// </summary>
        private async Task LoadUnitData(Action<SkeletonAnimation, bool> callBack = null)
        {
            var unitAnimation = await SpineAnimationManager.Instance.LoadUnitAnimationAsync(unitId, variationNumber);
            await SetVoice();
            if (!IsKeepGoing()) return;

            // SetAngler clones the loaded prefab and gives the clone to the callback, which makes
            // it the main angler.
            SetAngler(unitAnimation, animation =>
            {
                Angler = animation;
                callBack?.Invoke(Angler, true);
            });
            // Observable.FromCoroutine does not start until it is awaited, so these lambdas read
            // Angler after SetAngler has assigned it.
            var beforeFade = Observable
                .FromCoroutine(_ => Angler.skeleton.FadeTo(0, 0, TimeNode.UI));
            var afterFade = Observable
                .FromCoroutine(_ => Angler.skeleton.FadeTo(1, 0, TimeNode.UI));

            await SetAnglerAnimation(beforeFade, afterFade);
        }
        /// <summary>
        /// 2体セットユニットユニットデータ読み込み
        /// </summary>
        private async Task LoadUnitsData(Action<SkeletonAnimation, bool> callBack = null)
        {
            //2体セットユニットの場合
            var unitAnimations = await SpineAnimationManager.Instance.LoadUnitAnimationsAsync(unitId, variationNumber);
            var unitAnimation = unitAnimations;

            // Both units must be present; otherwise nothing is instantiated and the anglers stay
            // as destroyed above.
            if (unitAnimation.Length < 2 || unitAnimation[0] == null || unitAnimation[1] == null)
            {
                return;
            }
            await SetVoice();
            if (!IsKeepGoing()) return;

            // The unit with the smaller local x becomes the main angler and the other one the sub
            // angler; for example, x values 1.2 and -0.5 give leftUnitIndex 1, and (1 + 1) % 2 = 0
            // picks the other unit.
            var leftUnitIndex = unitAnimation[0].transform.localPosition.x <= unitAnimation[1].transform.localPosition.x ? 0 : 1;
            SetAngler(unitAnimation[leftUnitIndex], animation =>
            {
                Angler = animation;
                // The main angler is moved to the origin; the sub angler is placed afterwards from
                // the two original transforms.
                Angler.transform.localPosition = Vector3.zero;
                callBack?.Invoke(Angler, true);
            });
            SetAngler(unitAnimation[(leftUnitIndex + 1) % 2], animation =>
            {
                SubAngler = animation;
                TwoForOneUnitUtility.ReflectRightUnitPosition(unitAnimation[leftUnitIndex].transform,
                    unitAnimation[(leftUnitIndex + 1) % 2].transform, SubAngler);
                callBack?.Invoke(SubAngler, false);
            });

            // Both fades run together, and WhenAll finishes when both coroutines have ended.
            var beforeFade = Observable.WhenAll(
                Observable.FromCoroutine(_ => Angler.skeleton.FadeTo(0, 0, TimeNode.UI)),
                Observable.FromCoroutine(_ => SubAngler.skeleton.FadeTo(0, 0, TimeNode.UI)));
            var afterFade = Observable.WhenAll(
                Observable.FromCoroutine(_ => Angler.skeleton.FadeTo(1, 0, TimeNode.UI)),
                Observable.FromCoroutine(_ => SubAngler.skeleton.FadeTo(1, 0, TimeNode.UI)));

            await SetAnglerAnimation(beforeFade, afterFade);
        }

        /// <summary>
        /// Clones the prefab at unit scale and passes the clone's SkeletonAnimation to setAngler;
        /// every caller here passes a callback, which is invoked without a null check.
        /// </summary>
        private void SetAngler(GameObject original, Action<SkeletonAnimation> setAngler = null)
        {
            var cloneObject = Object.Instantiate(original);
            cloneObject.transform.localScale = Vector3.one;
            setAngler.Invoke(cloneObject.GetComponent<SkeletonAnimation>());
        }

        /// <summary>
        /// Hides the anglers, switches them to the looping idle motion, waits 200 ms so the new
        /// pose settles while hidden, then shows them again and fires the tutorial callback.
        /// </summary>
        async private Task SetAnglerAnimation(IObservable<Unit> beforeFade, IObservable<Unit> afterFade)
        {
            await beforeFade;

            Angler.loop = true;
            Angler.AnimationName = waitAnimationName;
            if (SubAngler != null)
            {
                SubAngler.loop = true;
                SubAngler.AnimationName = waitAnimationName;

            }

            await TaskUtil.Delay(200);
            await afterFade;

            TutorialInfo.Instance.Param.CallBack?.Invoke();
        }

        /// <summary>
        /// Unlike LoadUnitDataAsync, this also nulls the references, so the main loop and
        /// ShowBalloon see that no angler is present.
        /// </summary>
        public void DestroyAngler()
        {
            if(Angler != null)
            {
                Angler.skeletonDataAsset.Clear();
                Object.Destroy(Angler.gameObject);
                Angler = null;
            }

            if(SubAngler != null)
            {
                SubAngler.skeletonDataAsset.Clear();
                Object.Destroy(SubAngler.gameObject);
                SubAngler = null;
            }
        }

        /// <summary>
        /// Full teardown for leaving the screen: voice, looping sounds and both anglers.
        /// </summary>
        public void Clear()
        {
            StopVoice();
            StopLoopSe();
            DestroyAngler();
        }

        #endregion

        #region 開始演出

        /// <summary>
        /// Casts the float in three timed legs that use unscaled real time (0.23 s arc, 0.4 s rise,
        /// 0.4 s drop) and then splashes; isPlayingStartRippleAnimation holds back the Start
        /// phase's timer until it ends.
        /// </summary>
        IEnumerator PlayStartRippleAnimation()
        {
            isPlayingStartRippleAnimation = true;
            var fishingAnim = _fishing.FishingAnimationPanel;
            fishingAnim.FloatRippleObj.gameObject.SetActive(true);
            var cacheScale = fishingAnim.FloatRippleObj.transform.localScale;
            // The float is drawn at 85% scale and frozen (speed 0) while airborne; both values are
            // restored after the splash.
            fishingAnim.FloatRippleObj.transform.localScale = cacheScale * 0.85f;
            fishingAnim.FloatRippleObj.speed = 0f;
            fishingAnim.OnResetSplash();

            var anchorStartPos = new Vector3(-0.3f, 1.3f + allCurrentPosY, 0);
            var anchorEndPos = new Vector3(-1f, 1.3f + allCurrentPosY, 0);
            // Points the float's up axis at a point that slides from anchorStartPos (val 0) to
            // anchorEndPos (val 1), so it tilts as it travels.
            Action<float> onLookAt = val => {
                var vec =
                    Vector3.Normalize(Vector3.Lerp(anchorStartPos, anchorEndPos, val) -
                                      fishingAnim.FloatRippleObj.transform.position);
                fishingAnim.FloatRippleObj.transform.up = vec;
            };
            float limit = 0.23f;
            float time = 0;
            float realTime = Time.realtimeSinceStartup;

            var startPos = new Vector3(0.3f, 1 + allCurrentPosY, 0);
            var operationPos = startPos + Vector3.right * 2;
            // The angler's cast motion plays at 65% speed during the first leg and returns to
            // normal speed afterwards.
            Angler.timeScale = 0.65f;
            while (time <= limit)
            {
                var now = Time.realtimeSinceStartup;
                // Real time is used, so the cast is unaffected by Time.timeScale.
                time += now - realTime;
                realTime = now;
                var pos = Vector3.Lerp(startPos, operationPos, time / limit);
                // The sine subtracts up to 1 unit at the midpoint, dipping the float between
                // startPos and operationPos.
                pos.y = pos.y + -1 * Mathf.Sin(time / limit * Mathf.PI);

                fishingAnim.FloatRippleObj.transform.position = pos;
                onLookAt(0);
                yield return null;
            }

            Angler.timeScale = 1.0f;
            // The overshoot past the 0.23 s limit is carried into the next leg instead of being
            // lost.
            time -= limit;

            limit = 0.4f;
            // With operationPos at (2.3, 0.7), the rise ends at (-1.1, 1.9).
            var toweenPos = operationPos + new Vector3(-3.4f, 1.2f, 0f);

            while (time <= limit)
            {
                var now = Time.realtimeSinceStartup;
                time += now - realTime;
                realTime = now;
                var yPos = Mathf.Lerp(operationPos.y, toweenPos.y, time / limit);
                Vector3 pos = Vector3.Lerp(new Vector3(operationPos.x, yPos, operationPos.z),
                    toweenPos, time / limit);

                fishingAnim.FloatRippleObj.transform.position = pos;
                onLookAt(time / limit);
                yield return null;
            }

            time -= limit;

            // The drop target is recomputed here; it is the same point the marker and sub-fish
            // steer toward.
            rippleEndPos =  new Vector3(-1.5f + toweenPos.x, -2.5f + allCurrentPosY, 0);

            limit = 0.4f;
            onLookAt(1f);
            var rot = fishingAnim.FloatRippleObj.transform.rotation;
            while (time <= limit)
            {
                var now = Time.realtimeSinceStartup;
                time += now - realTime;
                realTime = now;
                var xPos = Mathf.Lerp(toweenPos.x, rippleEndPos.x, time / limit);
                var yPos = Mathf.Lerp(toweenPos.y, rippleEndPos.y, time / limit);
                // x and y are eased separately and then blended, giving a curved drop that ends
                // exactly on rippleEndPos when the factor reaches 1.
                Vector3 pos = Vector3.Lerp(new Vector3(xPos, toweenPos.y, toweenPos.z),
                    new Vector3(rippleEndPos.x, yPos, rippleEndPos.z), time / limit);
                fishingAnim.FloatRippleObj.transform.position = pos;
                // The tilt from the rise is eased back to upright during the drop.
                var lerpedRot = Quaternion.Lerp(rot, Quaternion.identity, time / limit);
                fishingAnim.FloatRippleObj.transform.rotation = lerpedRot;
                yield return null;
            }

            AudioManager.Instance.PlaySe("se_549");

            fishingAnim.OnStartSplash(Vector3.one * 0.7f, 0.45f);
            fishingAnim.FloatRippleObj.transform.localScale = cacheScale;
            fishingAnim.FloatRippleObj.speed = 1f;
            isPlayingStartRippleAnimation    = false;
            
        }

        #endregion

        #region アウト演出

        /// <summary>
        /// Over 0.6 s, reels the float toward the angler while the caught item follows. A gacha
        /// catch shows the treasure box on a parabola, any other catch shows the item image, and no
        /// result shows nothing. After a further 0.36 s it resets the float, splash and image.
        /// </summary>
        IEnumerator PlayFinishRippleAnimation()
        {
            isPlayingFinishRippleAnimation = true;
            var fishingAnim = _fishing.FishingAnimationPanel;
            // Turning the object off and on again re-runs its disable and enable handling before
            // the reel-in starts.
            fishingAnim.FloatRippleObj.gameObject.SetActive(false);
            fishingAnim.FloatRippleObj.gameObject.SetActive(true);
            fishingAnim.FloatRippleObj.speed = 0f;
            var cacheScale = fishingAnim.FloatRippleObj.transform.localScale;
            fishingAnim.FloatRippleObj.transform.localScale = cacheScale * 0.85f;
            var startPos = fishingAnim.FloatRippleObj.transform.position;
            var endPos = new Vector3(0.75f, 0.55f + allCurrentPosY, 0f);
            float limit = 0.6f;
            float time = 0f;
            float realTime = Time.realtimeSinceStartup;

            var isActive = FishingResult != null;
            // The item image is shown only when there is a result and it is not a gacha ticket.
            _fishing.FishImage.gameObject.SetActive(isActive && FishingResult.GachaDrawResult == null);
            _fishing.FishImage.color = Color.white;
            fishingAnim.OnResetSplash();
            fishingAnim.OnStartSplash(Vector3.one * 1.5f, 1f);
            // The image is turned to point down and mirrored vertically so it hangs from the line.
            _fishing.FishImage.transform.right = Vector3.down;
            _fishing.FishImage.transform.localScale = new Vector3(1f, -1f, 1f);
            
            if (FishingResult != null && FishingResult.GachaDrawResult != null)
            {
                //巻物
                treasureBox.gameObject.SetActive(isActive && FishingResult.GachaDrawResult != null);
                // The box's animator is enabled but frozen at speed 0; HitGachaTicket sets the
                // speed to 1 to play it.
                treasureBox.BoxAnim1.GetComponent<Animator>().enabled = true;
                treasureBox.BoxAnim1.gameObject.SetActive(true);
                treasureBox.BoxAnim1.GetComponent<Animator>().speed = 0f;
            }

            while (time <= limit)
            {
                var now = Time.realtimeSinceStartup;
                time += now - realTime;
                realTime = now;
                var t = time / limit;
                // The blend factor is Mathf.Sin(t) in radians, so at t = 1 it reaches about 0.84
                // rather than 1.
                var pos = Vector3.Lerp(
                    new Vector3(startPos.x, Mathf.Lerp(startPos.y, endPos.y, Mathf.Sin(t * Mathf.PI * 0.5f)), startPos.z),
                    new Vector3(Mathf.Lerp(startPos.x, endPos.x, Mathf.Sin(t * Mathf.PI * 0.5f)), endPos.y, endPos.z),
                    Mathf.Sin(t));
                // At t = 1 this adds sin(0.8π) ≈ 0.59, so the float ends above endPos.y.
                pos.y = pos.y + Mathf.Sin(t * Mathf.PI * 0.8f);//正弦波で上下に浮かせる
                fishingAnim.FloatRippleObj.transform.position = pos;

                if (FishingResult != null && FishingResult.GachaDrawResult != null)//巻物の場合
                {
                    var maxHeight = 3.1f;

                    var angleDeg = 54.0f;
                    var angleRad = Mathf.Deg2Rad * angleDeg;

                    var gravity = 2f;
                    //放物線を描く
                    var totalTime = t * 2;

                    //水平方向の速度は一定
                    var posx = startPos.x - 1 + maxHeight * Mathf.Cos(angleRad) * totalTime;

                    //垂直方向の計算を行う
                    var posy = startPos.y + (maxHeight * Mathf.Sin(angleRad) * totalTime - 0.5f * gravity * totalTime * totalTime);

                    //出現させたいものに適用する
                    _fishing.FishImage.transform.position = new Vector3(posx, posy);
                    // The world point is projected through the UI camera and back onto the item
                    // image's rect plane, so the box lands where the image would be on the UI
                    // canvas.
                    var viewportPos = RectTransformUtility.WorldToScreenPoint(sceneModel.Camera.Ui, _fishing.FishImage.transform.position);
                    Vector3 worldPos = Vector3.zero;
                    RectTransformUtility.ScreenPointToWorldPointInRectangle(_fishing.FishImage.GetComponent<RectTransform>(), viewportPos, sceneModel.Camera.Ui, out worldPos);
                    treasureBox.gameObject.transform.position = worldPos;
                }
                else
                {
                    // The image follows the float at 1.5 times its position, easing to 1.3 times,
                    // plus a small offset.
                    _fishing.FishImage.transform.position = pos * Mathf.Lerp(1.5f, 1.3f, t) +
                                                            new Vector3(-0.1f, -0.01f, 0);//徐々に小さくして、位置修正
                }
                yield return null;
            }

            if (FishingResult != null && FishingResult.GachaDrawResult != null)//巻物の場合
            {

                // The short bounce runs on its own, so the 0.36 s hold below starts at once.
                Observable.FromMicroCoroutine(() => PlayJumpingTresureBox()).Subscribe(_ =>
                {
                });
            }

            time = 0f;
            // realTime is not reset here, so the first step also counts any time since the last
            // frame of the loop above.
            while (time <= 0.36f)
            {
                var now = Time.realtimeSinceStartup;
                time += now - realTime;
                realTime = now;
                yield return null;
            }
            fishingAnim.FloatRippleObj.transform.localScale = cacheScale;
            fishingAnim.OnResetSplash();
            _fishing.FishImage.color = new Color(1f, 1f, 1f, 0f);
            if (!_fishing.FishImage.gameObject.activeSelf)
            {
                _fishing.FishImage.gameObject.SetActive(false);
            }
            fishingAnim.FloatRippleObj.gameObject.SetActive(false);
            isPlayingFinishRippleAnimation = false;
       
        }

        /// <summary>
        /// Bounces the box for four frames, one offset per frame: sin(2 × 0.02π) ≈ 0.125, then 0,
        /// then sin(0.02π) ≈ 0.063, then 0, all relative to its position when the bounce began.
        /// </summary>
        IEnumerator PlayJumpingTresureBox()
        {
            var index = new float[] {2f, 0f, 1f, 0f};
            var endPos = treasureBox.transform.position;
            for (var i = 0; i < index.Length; i++)
            {
                var addY =Mathf.Sin(index[i] * 0.1f * Mathf.PI * 0.2f);
                var posy = (endPos.y) +addY;
 
                treasureBox.gameObject.transform.position = new Vector3(endPos.x, posy);
                yield return null;
            }
        }

        #endregion

        Vector2 GetCanvasCenter()
        {
            return new Vector2(Screen.width / 2f, Screen.height / 2f);
        }

        /// <summary>
        /// With wait set and a voice still playing, the request is queued on that voice's
        /// completion and retried without waiting; otherwise it starts at once under a new sequence
        /// number.
        /// </summary>
        private void PlayVoice(long unitId, VoiceType voiceType, Action onCompleted = null, bool wait = false)
        {
            if (wait && voiceController != null && voiceController.IsPlaying)
            {
                voiceController.OnCompleted += () => PlayVoice(unitId, voiceType, onCompleted, false);
                return;
            }

            // The async play is started without being awaited; the sequence number is incremented
            // first, which lets a newer request override an older one still loading.
            Observable.ReturnUnit()
                .Subscribe(async _ => await PlayVoiceAsync(++currentVoiceIndex, unitId, voiceType, onCompleted));
        }

        private void StopVoice()
        {
            if (voiceController != null)
            {
                voiceController.Abort();
                voiceController = null;
            }
        }

        private ISoundController voiceController;
        private int              currentVoiceIndex;

        /// <summary>
        /// The await lets requests overlap: if a throw voice (index 1) is still loading when the
        /// wait voice (index 2) is requested, the first clip is dropped on arrival because
        /// currentVoiceIndex is already 2.
        /// </summary>
        private async Task PlayVoiceAsync(int voiceIndex, long unitId, VoiceType voiceType, Action onCompleted)
        {
            StopVoice();
            var clip = await VoiceSetting.CreateInstance(unitId.ToString(), voiceType).Preload();
            if (currentVoiceIndex != voiceIndex) return;
            voiceController = VoiceManager.Instance.MakeVoiceController(clip);
            if (onCompleted != null) voiceController.OnCompleted += onCompleted;
            voiceController.Play();
        }


        /// <summary>
        /// Time of the main angler's first Spine track, or 0 when there is no angler or no track;
        /// the phase timers compare against it so a phase does not end before its motion has run.
        /// </summary>
        private float GetAnglerAnimationTime()
        {
            var track = Angler?.state.Tracks.FirstOrDefault();
            return track == null ? 0 : track.AnimationTime;
        }

        /// <summary>
        /// Random pause in the Wait phase, from 0.5 s up to the waiting voice length plus 1 s; for
        /// example, a 2 s voice gives a range of 0.5 to 3 s.
        /// </summary>
        float GetRandomWaitTime()
        {
            var min = 0.5f;
            var max = waitingVoiceLength + 1f;
            return UnityEngine.Random.Range(min, max);
        }

        /// <summary>
        /// Rebuilds the handler for every status. The closures share locals (fish position, phase
        /// flags, timers) that start fresh on each run because Initialize calls this each time. It
        /// also resets the main fish to its sprite, half scale and a start point near the landing
        /// spot.
        /// </summary>
        private void SetAnimation()
        {
            // With rippleEndPos (-2.6, -2.8), the main fish starts at about (-0.94, -4.24).
            mainFish.transform.position = rippleEndPos / 0.66f + new Vector3(3f, 0f);
            var fishImage = mainFish;
            var fishTrans = fishImage.transform;
            var black = Color.black;
            var right = Vector3.zero;
            // Marker target derived from the landing point: (-2.6 × 0.95, -2.8 × 1.05) / 0.66 ≈
            // (-3.74, -4.45). MoveFishCoroutine uses the same formula.
            var markerPos = new Func<Vector2>(() =>
            {
                var vec = new Vector2(rippleEndPos.x * 0.95f, rippleEndPos.y * 1.05f);
                return vec / 0.66f;
            });
            var getNormalizeMarkerToFish = new Func<Vector2>(() => { return (markerPos() - fishTrans.position.XY()).normalized; });
            Action setRight = () => right = mainFish.transform.right;
            // Fades the silhouette from clear (0) to 60% black (1); Mathf.Lerp clamps, so values
            // outside 0 to 1 stop at those ends.
            Action<float> onFadeMainFishCol = val =>
                               {
                                   black.a = Mathf.Lerp(0f, 0.6f, val);
                                   fishImage.color = black;
                               };
            Action lookAtRipple = () =>
                                  {
                                      var vec = getNormalizeMarkerToFish();
                                      var normalized = new Vector3(vec.x, vec.y);
                                      fishTrans.right = normalized;
                                  };
            var fishPos = Vector2.one;
            // Captures the rush starting point as the fish's current position plus 0.1 in x;
            // onRush blends from here.
            Action setValue = () =>
                              {
                                  fishImage.sprite = cacheSprite;
                                  fishImage.SetNativeSize();
                                  fishTrans.localScale = GetLocalScale(true) * 0.5f;
                                  fishPos = fishTrans.position.XY() + new Vector2(0.1f, 0);
                              };
            // Moves the fish from fishPos toward the marker; Vector2.Lerp clamps val to 0..1, so
            // callers that pass values above 1 only hold it at the marker. The facing flips by the
            // x sign of the travel direction.
            var onRush = new Action<float>(val =>
                                           {
                                               var pos = Vector2.Lerp(fishPos, markerPos(), val);
                                               var shiftedPos = pos;
                                               shiftedPos.x += 0.1f;

                                               fishTrans.position = new Vector3(shiftedPos.x, shiftedPos.y, -0.01f);
                                               var rightDir = (pos - fishPos).normalized;
                                               var isRight = rightDir.x >= 0;
                                               fishTrans.localScale = GetLocalScale(isRight) * 0.5f;
                                           });
            setValue();
            var isStart = false;
            var startTime = 0f;
            animation.Clear();
            IDisposable rippleStartStream = null;
            // Start phase: voice and cast ripple, then move to Wait about 0.1 s after both the
            // ripple and the cast motion have finished.
            animation.Add(FishingStatus.Start, new FishingAnimInfo()
            {
                OnInitialize = () =>
                               {
                                   isPlayedVoiceAction = null;
                                   PlayVoice(unitId, VoiceType.Fish_Throw);
                                   isStart = true;
                                   // Guarded so that a repeated initialize within one run does not
                                   // start a second cast.
                                   if (rippleStartStream == null)
                                   {
                                       rippleStartStream = Observable.FromMicroCoroutine(PlayStartRippleAnimation).Subscribe();
                                   }

                                   SetPlayAnimationState();
                                   ToNextCallState();
                               },
                OnUpdate = time =>
                           {
                               // While the ripple plays, startTime follows the phase clock, so the
                               // 0.1 s margin is counted from the ripple's end.
                               if (!isStart || isPlayingStartRippleAnimation)
                               {
                                   startTime = time;
                                   return;
                               }
                               else if(!isPlayingStartRippleAnimation && rippleStartStream != null)
                               {
                                   rippleStartStream.Dispose();
                                   rippleStartStream = null;
                               }

                               //Animの経過時間
                               var animTime = GetAnglerAnimationTime();

                               // startTime keeps the larger of itself and the motion time; for
                               // example, if the ripple ends at 1.0 s and the motion reads 1.5 s,
                               // the phase ends once time reaches 1.6 s.
                               startTime = Mathf.Max(startTime, animTime);


                               if (time >= startTime + 0.1f)
                               {
                                   OnCompStart(null);
                               }
                           }
            });

            var isWait        = false;
            var waitTime      = 0f;
            var randomWaitTime = 0f;
            // Wait phase: the silhouette rushes to the marker and fades in over 0.9 s, the wait
            // voice is queued, and Battle starts after the motion time plus a random pause.
            animation.Add(FishingStatus.Wait, new FishingAnimInfo()
            {
                OnInitialize = () =>
                               {
                                   if (!fishImage.gameObject.activeSelf)
                                   {
                                       fishImage.gameObject.SetActive(true);
                                   }

                                   //マーカーと魚の位置から回転
                                   setRight();
                                   onFadeMainFishCol(0);
                                   setValue();
                                   var timer = 0f;
                                   lookAtRipple();
                                   // Runs per frame on unscaled UI time and disposes itself at 0.9
                                   // s.
                                   fishStream = Observable.EveryUpdate().Subscribe(_ =>
                                                                                    {
                                                                                        timer += TimeNode.UI.UnscaledDelta;
                                                                                        var val = timer / 0.9f;
                                                                                        onRush(val);
                                                                                        // The seventh power keeps the fish nearly invisible
                                                                                        // until the end: val 0.5 gives 0.0078, or about 0.5%
                                                                                        // alpha after the 0.6 scale, and val 1 gives the
                                                                                        // full 60%.
                                                                                        onFadeMainFishCol(Mathf.Pow(val, 7));
                                                                                        if (timer >= 0.9f)
                                                                                        {
                                                                                            fishStream?.Dispose();
                                                                                            fishStream = null;
                                                                                        }
                                                                                    });

                                   PlayVoice(unitId, VoiceType.Fish_Wait, null, true);
                                   isWait = true;
                                   randomWaitTime = GetRandomWaitTime();
                                   SetPlayAnimationState(true);

                                   ToNextCallState();
                               },
                OnUpdate = time =>
                           {
                               if (!isWait)
                               {
                                   waitTime = time;
                                   return;
                               }
                               // The factor swings slightly around 1; because Lerp clamps it, only
                               // the part below 1 pulls the fish back, so it twitches near the
                               // marker.
                               onRush(1f + Mathf.Sin(18.849556f * (time % 1)) * 0.005f);
                               var animTime = GetAnglerAnimationTime();
                               // The looping motion's time wraps, so waitTime keeps the largest
                               // value seen, which is at most one cycle of the motion.
                               waitTime = Mathf.Max(waitTime, animTime);
                               if (time >= waitTime + randomWaitTime)
                               {
                                   // Turning loop off before changing phase lets the current cycle
                                   // end instead of repeating.
                                   Angler.loop = false;

                                   OnCompWait(null);
                               }
                           }
            });

            var isBattle    = false;
            var battleTime  = 0f;
            var isMotionCancel = false;

            // Battle phase: the reel and splash loops start, and the phase waits for HitSeafood's
            // action. Otherwise, 1 s after the motion time it ends as a miss, unless a later click
            // holds it or a tutorial is running.
            animation.Add(FishingStatus.Battle, new FishingAnimInfo()
            {
                OnInitialize = () =>
                               {
                                   isMotionCancel = false;
                                   // Cleared on entry so that HitSeafood accepts a hit during this
                                   // battle.
                                   IsFailure = false;
                                   setRight();
                                   PlayVoice(unitId, VoiceType.Fish_Battle);

                                   isBattle = true;

                                   // Both loop starters check fishingState, which is already
                                   // Battle at this point, so both sounds are started.
                                   PlaySeReelLoop();

                                   PlaySeSplashesLoop();

                                   SetPlayAnimationState(true);
                                   ToNextCallState();
                               },
                OnUpdate = time =>
                           {
                               // A faster and wider twitch than in Wait, using the same clamped
                               // onRush.
                               onRush(1f + Mathf.Sin(time % 1f * Mathf.PI * 7f) * 0.01f);
                               if (!isBattle)
                               {
                                   battleTime = time;
                                   return;
                               }
                               // HitSeafood's action runs on the next battle frame; it moves to
                               // Finish itself, so the timeout below does not apply to that path.
                               if (isPlayedVoiceAction != null)
                               {

                                   isPlayedVoiceAction();
                                   isPlayedVoiceAction = null;
                               }

                               //Animの経過時間
                               var animTime = GetAnglerAnimationTime();

                               battleTime = Mathf.Max(battleTime, animTime);

                               if (time >= battleTime + 1f)
                               {
                                   // A click after the timeout sets a latch that Battle initialize
                                   // clears, so this timeout cannot end this phase again.
                                   if (isHitClickAfter)
                                   {
                                       isMotionCancel = true;
                                       return;
                                   }

                                   if (isMotionCancel) return;
                                   if(TutorialInfo.Instance.IsTutorialActive()) return;
                                   onFadeMainFishCol(0);
                                   Angler.loop = false;
                                   OnCompBattle(null);
                               }
                           }
            });

            // Finish phase: plays the reel-in ripple, then chooses the outcome 0.5 s after the
            // finish motion, and not before the ripple is done.
            animation.Add(FishingStatus.Finish, new FishingAnimInfo()
            {
                OnInitialize = () =>
                               {
                                   setRight();
                                   SetPlayAnimationState();
                                   Observable.FromMicroCoroutine(PlayFinishRippleAnimation).Subscribe(_ => { });
                                   onFadeMainFishCol(0);
                                   ToNextCallState();
                               },
                OnUpdate = time =>
                           {
                               // A strong twitch: the factor dips as low as 0.9, which visibly
                               // pulls the fish back toward its start.
                               onRush(1f + Mathf.Sin(time % 1f * Mathf.PI * 8f) * 0.1f);
                               var track = Angler.state.Tracks.FirstOrDefault();
                               var finishTime = 0.5f + (track != null ? track.AnimationTime : 0f);
                               // OnCompFinish may be called on several frames while a gacha ticket
                               // is opening; isCompleteGachaTicketMotion makes those later calls
                               // return early.
                               if (time >= finishTime && !isPlayingFinishRippleAnimation)
                               {
                                   OnCompFinish(null);
                               }
                           }
            });

            #region 成功

            /// <summary>
            /// 成功
            /// </summary>
            var isSuccess   = false;
            var successTime = 0f;

            // Success phase: plays the success voice (whose completion also runs any pending
            // isPlayedVoiceAction) and ends the run 0.5 s after the motion time.
            animation.Add(FishingStatus.Success, new FishingAnimInfo()
            {
                OnInitialize = () =>
                               {
                                   PlayVoice(unitId, VoiceType.Fish_Success, () => { isSuccess = true; isPlayedVoiceAction?.Invoke(); isPlayedVoiceAction = null;});

                                   SetPlayAnimationState();
                                   ToNextCallState();
                               },
                OnUpdate = time =>
                           {
                               // Keeps the larger of the stored time and the current motion time,
                               // the same rule the other phases use.
                               successTime = successTime > GetAnglerAnimationTime()
                                               ? successTime
                                               : GetAnglerAnimationTime();
                               if (time >= successTime + 0.5f)
                               {
                                   OnCompFishing(null);
                               }
                           }
            });

            #endregion

            #region 失敗

            /// <summary>
            /// 失敗
            /// </summary>
            var isFailure   = false;
            var failureTime = 0f;

            // Failure phase: the same timing as Success, but it also raises OnFailed when the
            // phase begins.
            animation.Add(FishingStatus.Failure, new FishingAnimInfo()
            {
                OnInitialize = () =>
                               {
                                   PlayVoice(unitId, VoiceType.Fish_Failure, () => { isFailure = true; isPlayedVoiceAction?.Invoke(); isPlayedVoiceAction = null;});

                                   SetPlayAnimationState();
                                   OnFailed?.Invoke();
                                   ToNextCallState();
                               },
                OnUpdate = time =>
                           {
                               failureTime = failureTime > GetAnglerAnimationTime() ? failureTime : GetAnglerAnimationTime();
                               if (time >= failureTime + 0.5f)
                               {
                                   OnCompFishing(null);
                               }
                           }
            });

            #endregion

            // Discovery phase: plays the discovery motion only; HitGachaTicket's Complete
            // subscription moves on from here.
            animation.Add(FishingStatus.Discovery, new FishingAnimInfo()
            {
                OnInitialize = () =>
                               {
                                   SetPlayAnimationState();
                                   ToNextCallState();
                               },
                OnUpdate = _ =>
                           {

                           }
            });
        }

        /// <summary>
        /// Stops every running loop and empties the list, so calling it more than once is harmless.
        /// </summary>
        private void StopLoopSe()
        {
            foreach (ISoundController soundController in loopSeControllers)
            {
                soundController.Stop();
            }
            loopSeControllers.Clear();
        }

        /// <summary>
        /// Shared end of a run, used both by a normal finish and by Cancel. It resets the gacha
        /// guard, rush stream, click flag, float and fish, returns the status to Start, and sets
        /// isCompleted so the loop exits. It then puts both anglers back into the idle loop.
        /// </summary>
        void OnCompFishing(TrackEntry entry)
        {
            isCompleteGachaTicketMotion = true;
            fishStream?.Dispose();
            fishStream = null;
            isHitClickAfter = false;
            _fishing?.FishingAnimationPanel?.FloatRippleObj.gameObject.SetActive(false);
            mainFish.color = Color.clear;
            SetAnimationState(FishingStatus.Start);
            // With callState in Update after the Success or Failure initialize, this flips it to
            // Initialize for the next run; Initialize resets it anyway.
            ToNextCallState();

            isCompleted = true;
            Angler.loop = true;

            Angler.AnimationName = waitAnimationName;

            //2体セットユニットの場合
            if (SubAngler != null)
            {
                //両ユニット時間同期
                var anglerAnimationWaitTrack = SubAngler.state.GetCurrent(0);
                // The angler is re-synchronized only when the sub angler is already idling;
                // otherwise both simply restart the idle motion.
                if (anglerAnimationWaitTrack?.Animation?.Name == waitAnimationName)
                {
                    var anglerAnimationWaitTime = anglerAnimationWaitTrack.AnimationTime;
                    var anglerAnimationTrack = Angler.state.GetCurrent(0);
                    if (anglerAnimationTrack != null)
                    {
                        var anglerAnimationTime = anglerAnimationTrack.AnimationTime;
                        // t is how far the sub angler's idle motion is ahead of the main angler's.
                        // For example, sub 0.8 and main 0 gives Update(0.8), so both idle in step.
                        var t = anglerAnimationWaitTime - anglerAnimationTime;
                        //Update(マイナス値)では時間が戻らないのでマイナスにならないように調整
                        var deltaTime = anglerAnimationTime + t < 0 ? 0 : t;

                        //待機手前状態の場合、アングラーと同じ時間（もしくは誤差マイナス中の時間）まで動かす
                        Angler.Update(deltaTime);
                    }
                }

                SubAngler.loop = true;
                SubAngler.AnimationName = waitAnimationName;
            }

            // Emptying the table stops any further handler calls until the next run's
            // SetAnimation.
            animation.Clear();
        }

        /// <summary>
        /// Chooses the outcome: a result with an item type and a gacha result opens the ticket, a
        /// result with an item type succeeds, and anything else, including no result, fails.
        /// </summary>
        void OnCompFinish(TrackEntry entry)
        {
            if (FishingResult != null)
            {
                if (FishingResult.ItemType.HasValue)
                {
                    //ガチャ巻物の場合はアニメーションを待って開ける
                    if (FishingResult.GachaDrawResult != null)
                    {
                        // The first call sets the guard to false; the later Finish frames before
                        // the Discovery switch return here.
                        if (!isCompleteGachaTicketMotion) return;
                        isCompleteGachaTicketMotion = false;
                        HitGachaTicket();
                        return;
                    }

                    FishingSuccess();
                    return;
                }
            }

            FishingFailure();
        }

        /// <summary>
        /// Sound, Success status and Initialize step in one place, shared by the normal path and
        /// the ticket-opening path.
        /// </summary>
        private void FishingSuccess()
        {
            AudioManager.Instance.PlaySe("se_549");
            SetAnimationState(FishingStatus.Success);
            ToNextCallState();
            TutorialInfo.Instance.Param.CallBack?.Invoke();
        }

        private void FishingFailure()
        {
            AudioManager.Instance.PlaySe("se_537");
            SetAnimationState(FishingStatus.Failure);
            ToNextCallState();
        }

        /// <summary>
        /// Set when the battle times out and cleared when Battle begins; while it is true,
        /// HitSeafood ignores hits.
        /// </summary>
        public bool IsFailure { get; private set; }

        /// <summary>
        /// Battle timeout: marks the miss and moves to Finish; with no FishingResult, OnCompFinish
        /// will then choose failure.
        /// </summary>
        void OnCompBattle(TrackEntry entry)
        {
            IsFailure = true;
            SetAnimationState(Gemini.FishingStatus.Finish);
            ToNextCallState();
            StopLoopSe();
        }

        /// <summary>
        /// 釣れた魚
        /// </summary>
        public void HitSeafood(FishingResultEntity fishingResult, Action afterFinishAction,
            BoxGachaReseltAnimation treasureBoxAnimation = null, SceneModel sceneModel = null)
        {
            if (IsFailure)
            {
                return;
            }

            // Async void lambda: the caller does not wait for the layer change or image load, and
            // the phase changes after they complete.
            isPlayedVoiceAction = async () =>
            {
                //ガチャ巻物の場合は宝箱を上に出してアニメーションさせる
                if (fishingResult.GachaDrawResult != null)
                {
                    if (treasureBox == null)
                    {
                        treasureBox = treasureBoxAnimation;
                        this.sceneModel = sceneModel;
                    }

                    // For a gacha result the box is moved to the UI layer before it is shown.
                    await treasureBox.ChangeLayer("UI");
                }

                afterFinishAction();
                Angler.loop = false;
                // FishingResult is set before GetFishImageSize, which reads this property rather
                // than its argument.
                FishingResult = fishingResult;
                _fishing.FishImage.gameObject.SetActive(true);
                // ItemType.Value is read without a check, so the result must carry an item type.
                var sprite = await ItemUtil.LoadItemImageAsync(fishingResult.ItemType.Value, FishingResult.ResourceId);
                _fishing.FishImage.sprite = sprite;
                var size = GetFishImageSize(FishingResult);
                // The image is square, with a side from CalcFishImageSize.
                _fishing.FishImage.rectTransform.sizeDelta = new Vector2(size, size);
                SetAnimationState(FishingStatus.Finish);
                ToNextCallState();
                StopLoopSe();
            };
        }

        /// <summary>
        /// Fish are sized by their record length; any other item uses a fixed 5000, which gives
        /// 100.
        /// </summary>
        private float GetFishImageSize(FishingResultEntity result)
        {
            return FishingResult.ItemType == ItemType.Fish
                ? CalcFishImageSize(result.Record)
                : CalcFishImageSize(5000);
        }

        /// <summary>
        /// Maps a length in millimetres to an image side. Lengths are clamped to 1500..9000 and
        /// every millimetre above 9000 adds one third; the sum is divided by 50. Examples: 5000 →
        /// 100, 1000 → 1500 → 30, 12000 → 9000 + 1000 → 200.
        /// </summary>
        private static float CalcFishImageSize(int recordSizeMilliMeter)
        {
            var minFishMilliMeterSize = Mathf.Clamp(recordSizeMilliMeter, 1500, 9000);
            // The upper bound is the same difference, so this yields the excess over 9000; for
            // inputs at or below 9000 the difference is 0 or negative, and the result is 0.
            var restMilliMeter = Mathf.Clamp(recordSizeMilliMeter - minFishMilliMeterSize, 0,
                recordSizeMilliMeter - minFishMilliMeterSize);
            var restChangeValue = restMilliMeter / 3f;
            return (minFishMilliMeterSize + restChangeValue) / 100f * 2f;
        }

        /// <summary>
        /// Starts the box animation, then 0.1 s later switches to Discovery and waits for the
        /// angler's next Complete event before opening.
        /// </summary>
        private void HitGachaTicket()
        {
            treasureBox.BoxAnim1.GetComponent<Animator>().speed = 1f;
            treasureBox.Play(1, 1.4);
            Observable.Timer(TimeSpan.FromSeconds(0.1)).Subscribe(_ =>
            {
                SetAnimationState(FishingStatus.Discovery);
                ToNextCallState();
                Angler.loop = false;
                // Subscribed after the Discovery switch; OpenTreasureBox removes it so it fires
                // only once.
                Angler.AnimationState.Complete += OpenTreasureBox;
            });
        }

        /// <summary>
        /// Unsubscribes itself first, then moves to Success 0.5 s after the discovery motion
        /// completes.
        /// </summary>
        private void OpenTreasureBox(TrackEntry entry)
        {
            Angler.AnimationState.Complete -= OpenTreasureBox;
            Observable.Timer(TimeSpan.FromSeconds(0.5)).Subscribe(_value =>
            {
                FishingSuccess();
            });
        }

        /// <summary>
        /// Abandons the run at any phase; OnCompFishing sets isCompleted, so a running
        /// PlayFishingAnimation exits on its next frame and still calls OnCompleted.
        /// </summary>
        public void Cancel()
        {
            _fishing.FishingAnimationPanel.FloatRippleObj.gameObject.SetActive(false);
            StopVoice();
            StopLoopSe();
            OnCompFishing(null);
        }

        /// <summary>
        /// Wait → Battle; the Battle handler sets its state on the next frame.
        /// </summary>
        void OnCompWait(TrackEntry entry)
        {
            SetAnimationState(FishingStatus.Battle);
            ToNextCallState();
        }

        /// <summary>
        /// Start → Wait.
        /// </summary>
        void OnCompStart(TrackEntry entry)
        {
            SetAnimationState(FishingStatus.Wait);
            ToNextCallState();
        }

        /// <summary>
        /// Ratio of a 1280-wide reference to the current screen width; for example, a 2560-pixel
        /// screen gives 0.5.
        /// </summary>
        float GetCalcWidth()
        {
            return 1280f / Screen.width;
        }

        /// <summary>
        /// The same ratio for a 720-high reference.
        /// </summary>
        float GetCalcHeight()
        {
            return 720f / Screen.height;
        }

        /// <summary>
        /// x is always negative; isReverce chooses a positive y (true) or a negative y (false),
        /// which flips the sprite vertically as well.
        /// </summary>
        Vector3 GetLocalScale(bool isReverce)
        {
            return isReverce ? new Vector3(-0.3f, 0.3f, 0.3f) : new Vector3(-0.3f, -0.3f, 0.3f);
        }

        /// <summary>
        /// Starts the looping splash sound at 75% volume only during Battle and registers it for
        /// StopLoopSe; the return value is always 0.
        /// </summary>
        float PlaySeSplashesLoop()
        {
            if (fishingState == FishingStatus.Battle)
            {
                var audioClip = AudioManager.Instance.LoadSystemSe("se_550");
                var soundController = AudioManager.Instance.MakeSeController(audioClip);
                soundController.Loop = true;
                soundController.Volume = 0.75f;
                soundController.Play();
                loopSeControllers.Add(soundController);
            }

            return 0;
        }

        /// <summary>
        /// Starts the looping reel sound at full volume during Battle, under the same registration
        /// rule.
        /// </summary>
        float PlaySeReelLoop()
        {
            if (fishingState == FishingStatus.Battle)
            {
                var audioClip = AudioManager.Instance.LoadSystemSe("se_551");
                var soundController = AudioManager.Instance.MakeSeController(audioClip);
                soundController.Loop = true;
                soundController.Volume = 1f;
                soundController.Play();
                loopSeControllers.Add(soundController);
            }

            return 0;
        }

        /// <summary>
        /// 吹き出しアニメーション更新
        /// </summary>
        /// <param name="time"></param>
        public void UpdateBalloonPosition(float time)
        {
            // Color and scale are reset first, so only the Start pulse changes them afterwards.
            _fishing.BalloonImage.color = Color.white;
            _fishing.BalloonImage.transform.localScale = Vector3.one;
            switch (fishingState)
            {
                case FishingStatus.Start:
                    if (6 <= time && time <= BalloonAnimationStartLimit)
                    {
                        ShowBalloon(FishingStatus.Start, true);
                        // value ranges from 0.8 to 1.2. Lerp clamps the alpha, which stays at 1
                        // above 1 and drops to 0.86 at 0.8. The scale runs from 0.48 to 0.72.
                        var value = 1 + Mathf.Sin(time * 2) * 0.2f;//中央値1の0.8から1.2でループ
                        var balloonColor = _fishing.BalloonImage.color;
                        balloonColor.a = Mathf.Lerp(0.3f, 1f, value);
                        _fishing.BalloonImage.color = balloonColor;
                        _fishing.BalloonImage.transform.localScale = Vector3.one * (value * 0.6f);
                    }
                    else
                    {
                        ShowBalloon(FishingStatus.Start, false);
                    }

                    break;
                case FishingStatus.Battle:
                    ShowBalloon(FishingStatus.Battle, true);
                    break;
                case FishingStatus.Success:
                    ShowBalloon(FishingStatus.Success, true);
                    break;
                case FishingStatus.Failure:
                    ShowBalloon(FishingStatus.Failure, true);
                    break;
                default:
                    ShowBalloon(FishingStatus.Start, false);
                    break;
            }

            // The balloon follows the face marker every frame in Start, Success and Failure, and
            // on the first frame of any other status; after that it stays where it was placed.
            if (!prevStatus.HasValue || prevStatus != fishingState || fishingState == FishingStatus.Start ||
                fishingState == FishingStatus.Success ||
                fishingState == FishingStatus.Failure)
            {
                var fistPos = _fishing.FishingMainSpineWorld.FaceMarker.transform.position;
                _fishing.BalloonImage.transform.position = new Vector3(fistPos.x - 1.5f, fistPos.y + 1, 0);
            }

            prevStatus = fishingState;
        }

        /// <summary>
        /// The sprite changes only when visibility changes, because the early return below skips
        /// the rest when the balloon is already in the requested state. Without an angler the
        /// balloon is always hidden.
        /// </summary>
        private void ShowBalloon(FishingStatus state, bool show)
        {
            if (_fishing.BalloonImage.gameObject.activeSelf == show)
            {
                return;
            }

            if (Angler == null)
            {
                _fishing.BalloonImage.gameObject.SetActive(false);
                return;
            }

            switch (state)
            {
                case FishingStatus.Start:
                    _fishing.BalloonImage.sprite = _fishing.BalloonStart;
                    break;
                case FishingStatus.Battle:
                    _fishing.BalloonImage.sprite = _fishing.BalloonBattle;
                    break;
                case FishingStatus.Success:
                    _fishing.BalloonImage.sprite = _fishing.BalloonSuccess;
                    break;
                case FishingStatus.Failure:
                    _fishing.BalloonImage.sprite = _fishing.BalloonFailure;
                    break;
            }

            _fishing.BalloonImage.gameObject.SetActive(show);
            // Resizes to the chosen sprite's pixel size.
            _fishing.BalloonImage.SetNativeSize();
        }

        /// <summary>
        /// Main loop: it waits for an angler, keeps a scaled-time clock that resets whenever a
        /// phase initializes, runs the current handler, updates the balloon, and ends after
        /// OnCompFishing sets isCompleted.
        /// </summary>
        public IEnumerator PlayFishingAnimation()
        {
            Initialize();

            isPlaying = true;
            var timer = 0f;
            // timeSinceLevelLoad follows Time.timeScale, unlike the ripple coroutines, which use
            // real time.
            var realTime = Time.timeSinceLevelLoad;
            while (true)
            {
                if (Angler == null)
                {
                    yield return null;
                    continue;
                }

                var now = Time.timeSinceLevelLoad;
                timer += now - realTime;
                realTime = now;

                if (animation.ContainsKey(fishingState))
                {
                    switch (callState)
                    {
                        case CallStatus.Initialize:
                            // Resetting here means each OnUpdate receives the seconds since its
                            // phase began.
                            timer = 0;
                            animation[fishingState].OnInitialize?.Invoke();
                            break;
                        case CallStatus.Update:
                            animation[fishingState].OnUpdate?.Invoke(timer);
                            break;
                    }
                }

                UpdateBalloonPosition(timer);
                if (isCompleted)
                    break;
                yield return null;
            }

            isPlaying = false;
            // OnCompleted is invoked without a null check, so it must be assigned before the run
            // ends.
            OnCompleted(FishingResult);
            OnCompleted = null;
        }

        /// <summary>
        /// Each call flips between the two steps; a phase calls it once in OnInitialize and once
        /// more when it changes status.
        /// </summary>
        private void ToNextCallState()
        {
            callState = callState == CallStatus.Initialize ? CallStatus.Update : CallStatus.Initialize;
        }

        string GetSpineAnimationName(FishingStatus status)
        {
            return fishingMotion[(int) status];
        }

        string GetSpineSubAnimationName(FishingStatus status)
        {
            return fishingSubMotion[(int) status];
        }

        void SetAnimationState(FishingStatus state)
        {
            fishingState = state;
        }

        /// <summary>
        /// Starts the main motion for the current status. A sub angler follows with its own motion:
        /// "item" never loops and returns to idle when complete, and an idle request leaves an
        /// already idling sub angler alone so its loop is not restarted.
        /// </summary>
        void SetPlayAnimationState(bool isLoop = false)
        {
            Angler.loop = isLoop;
            Angler.AnimationName = GetSpineAnimationName(fishingState);

            //2体セットユニットの場合
            if (SubAngler != null)
            {
                // Removed first so that repeated calls never attach the handler twice.
                SubAngler.AnimationState.Complete -= OnCompleteSubMotion;
                var animationName = GetSpineSubAnimationName(fishingState);

                SubAngler.loop = animationName == "item" ? false : isLoop;

                var subAnimationTrack = SubAngler.AnimationState.GetCurrent(0);
                if (animationName == waitAnimationName)
                {
                    if (subAnimationTrack?.Animation?.Name == animationName)
                    {
                        return; //すでにWaitならWaitしなおさない
                    }
                }

                SubAngler.AnimationName = animationName;

                if (animationName == "item")
                {
                    SubAngler.AnimationState.Complete += OnCompleteSubMotion;
                }
            }
        }

        /// <summary>
        /// One-shot: it detaches itself and puts the sub angler back into the idle loop.
        /// </summary>
        private void OnCompleteSubMotion(TrackEntry entry)
        {
            SubAngler.AnimationState.Complete -= OnCompleteSubMotion;
            SubAngler.loop = true;
            SubAngler.AnimationName = waitAnimationName;
        }

        /// <summary>
        /// Moves one sub-fish for limit seconds along its own facing with a decaying push, steering
        /// between a random heading and the marker and fading it by distance; onCompleted runs at
        /// the end, which is how PlaySubFishAnimation chains moves.
        /// </summary>
        IEnumerator MoveFishCoroutine(Transform target, float limit, Action onCompleted)
        {
            Func<float>   getRandomPower  = () =>
                                            {
                                                var val = UnityEngine.Random.Range(0f, 1f);
                                                // A push of 2 to 5 times 0.017 gives 0.034 to 0.085
                                                // units per frame.
                                                return Mathf.Lerp(powerMin, powerMax, val) * 0.017f;
                                            };
            Func<float>   getRandomDecay  = () => { var val = UnityEngine.Random.Range(0f, 1f); return Mathf.Lerp(decayMin, decayMax, val); };
            Func<Vector2> getRandomVecter = () =>
                                            {
                                                var x = UnityEngine.Random.Range(-1f, 1f);
                                                var y = UnityEngine.Random.Range(-1f, 1f);
                                                return new Vector2(x, y) * 0.3f;
                                            };
            var           addPow          = getRandomPower();
            var           decayValue      = getRandomDecay();
            var           addVec          = getRandomVecter();
            // Overwrites the public field on every call, so the steering and fading radius is 1.3.
            moveLimitDistance = 1.3f;

            var endPos = new Vector2(rippleEndPos.x * 0.95f, rippleEndPos.y * 1.05f);
            endPos /= 0.66f;
            if (target == null)
                yield break;
            var targetPos = target.position.XY();
            // rate is the distance to the marker over 1.3. Lerp clamps it, so a fish farther than
            // 1.3 away steers straight at the marker, and one at 0.65 takes a half-and-half
            // heading.
            var rate = Vector2.Distance(endPos, targetPos) / moveLimitDistance;
            var vec = endPos - targetPos;
            var nextVec = Vector2.Lerp(addVec, vec, rate);
            var nextRot = new Vector3(nextVec.x, nextVec.y, 0).normalized;
            var targetRight = target.right;
            Action<float> lerpRot = val =>
                                    {
                                        var nextRight = Vector3.Lerp(targetRight, nextRot, val);
                                        target.right = nextRight;
                                    };
            var timer = 0f;
            var image = target.GetComponent<Image>();
            var mainColor = image.color;

            Action lerpColor = () =>
                               {
                                   var pos = target.position;
                                   var distanceRate = Vector2.Distance(endPos, pos) / moveLimitDistance;
                                   // Alpha is 0.5 at the marker and 0 at 1.3 away; for example,
                                   // 0.65 away gives 0.25. It is multiplied by 0.6 unless the
                                   // status has integer value 0.
                                   mainColor.a = Mathf.Lerp(0.5f, 0f, distanceRate) * (fishingState == 0 ? 1f : 0.6f);
                                   image.color = mainColor;
                               };
            while (timer <= limit)
            {
                if (target == null)
                    yield break;
                var rightVec = new Vector2(target.right.x, target.right.y);
                var nextPosAdd = rightVec.normalized * addPow;
                // The push shrinks every frame; for example, 0.05 with decay 0.98 is about 0.041
                // after ten frames.
                addPow *= decayValue;
                targetPos += nextPosAdd;
                // The fish is mirrored to face its x direction of travel.
                target.localScale = GetLocalScale(nextPosAdd.x >= 0);
                target.position = targetPos;
                var val = timer / limit;
                lerpRot(val);
                lerpColor();
                timer += TimeNode.UI.UnscaledDelta;
                yield return null;
            }

            onCompleted?.Invoke();
        }

        Action subFishStreamAct;

        /// <summary>
        /// Stops any previous wander and starts an endless wander for each sub-fish. Each fish's
        /// act starts a move of 1 to 2 s and calls itself again on completion; isPlayingSub
        /// prevents overlapping moves.
        /// </summary>
        public void PlaySubFishAnimation()
        {
            subFishStreamAct?.Invoke();
            subFishStreamAct = null;
            Func<float> getNextTime = () => UnityEngine.Random.Range(changeTimeMin, changeTimeMax);
            Action onPlayAct = null;
            foreach (var fishImage in subFishList)
            {
                var fishTrans = fishImage.transform;
                Action act = null;
                var isPlayingSub = false;
                IDisposable fishStream = null;
                act = () =>
                      {
                          if (isPlayingSub) return;
                          isPlayingSub = true;
                          // Each fish has its own stream variable, so the stop action below
                          // disposes only that fish's current move.
                          fishStream = Observable.FromMicroCoroutine(() => MoveFishCoroutine(fishTrans,
                                                                           getNextTime(),
                                                                           () =>
                                                                           {
                                                                               isPlayingSub = false;
                                                                               fishStream?.Dispose();
                                                                               act?.Invoke();
                                                                           })
                                                                      ).Subscribe();
                      };
                // The fish acts are combined into one multicast delegate that starts them all
                // together.
                if (onPlayAct == null)
                    onPlayAct = act;
                else
                    onPlayAct += act;

                if (subFishStreamAct == null)
                {
                    // The stop action also nulls act, so a move that is still finishing finds
                    // nothing to chain and the loop ends.
                    subFishStreamAct = () =>
                                       {
                                           fishStream?.Dispose();
                                           fishStream = null;
                                           onPlayAct = null;
                                           act = null;
                                       };
                }
                else
                {
                    subFishStreamAct += () =>
                                        {
                                            fishStream?.Dispose();
                                            fishStream = null;
                                            onPlayAct = null;
                                            act = null;
                                        };
                }

            }

            // The constructor adds fishMax (8) fish, so onPlayAct is not null here.
            onPlayAct();
        }

        /// <summary>
        /// Stops every sub-fish wander started by PlaySubFishAnimation; calling it again does
        /// nothing.
        /// </summary>
        public void OnRelease()
        {
            subFishStreamAct?.Invoke();
            subFishStreamAct = null;
        }
    }
}
