/*
 * Drives a character animation sequence for a creation screen in four phases (walk-in, start, time
 * and result), each run as a Unity coroutine that advances once per frame using real time,
 * unaffected by time scale. Each phase's Play method first marks the other phases complete so
 * their coroutines exit. It then lets the subclass fill the shared animation dictionary keyed by
 * CreationState and loops. The loop calls the current state's OnInitialize once while callState is
 * Initialize, then OnUpdate with elapsed seconds, with ToNextCallState flipping between the two.
 * Character loading replaces existing Spine instances, and two-for-one units get a sub character
 * at a computed offset. Helpers manage a speech balloon on the panel, looping sound effects and
 * particle effects, and each completion callback is invoked once and then cleared.
 */
using Gemini.Resource;
using Gemini.Resource.Sound;
using GeServerAgent.Model.Service;
using Spine.Unity.Gemini;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Creation.Animation.Base
{
    /// <summary>κΈ°λ³Έ ν¬λ¦¬μ—μ΄μ… μ• λ‹λ©”μ΄μ…</summary>
    public abstract class CreationAnimBase
    {
        /// <summary>ν¬λ¦¬μ—μ΄μ… λ©”μΈ ν¨λ„</summary>
        protected CreationsPanel creationPanel;
        /// <summary>μ λ‹› ID</summary>
        protected long unitId = 0;

        /// <summary>μ• λ‹λ©”μ΄μ… μƒνƒ</summary>
        protected CreationState animationState;
        /// <summary>νΈμ¶ μƒνƒ</summary>
        protected CallStatus callState = CallStatus.Initialize;
        /// <summary>λ§μ§€λ§‰μΌλ΅ μ μ„ λ• λ§ν’μ„  μƒνƒ</summary>
        private CreationState? prevBalloonState = null;

        /// <summary>μ‹μ‘ μ•λ‹λ©”μ΄μ… μƒνƒ</summary>
        public Action OnCompletedCreationWalk { get; set; }
        /// <summary>μ‹μ‘ μ•λ‹λ©”μ΄μ… ν”λ μ΄ μ¤‘μΈμ§€ μ—¬λ¶€</summary>
        public bool IsPlayingCreationWalk { get { return isPlayingCreationWalk; } }
        /// <summary>μ‹μ‘ μ•λ‹λ©”μ΄μ… μ™„λ£ μ—¬λ¶€</summary>
        private bool isCompletedCreationWalk = false;
        /// <summary>μ‹μ‘ μ•λ‹λ©”μ΄μ… ν”λ μ΄ μ¤‘μΈμ§€ μ—¬λ¶€</summary>
        private bool isPlayingCreationWalk = false;

        /// <summary>μ‹μ‘ μ•λ‹λ©”μ΄μ… μƒνƒ</summary>
        public Action OnCompletedCreationStart { get; set; }
        /// <summary>μ‹μ‘ μ•λ‹λ©”μ΄μ… ν”λ μ΄ μ¤‘μΈμ§€ μ—¬λ¶€</summary>
        public bool IsPlayingCreationStart { get { return isPlayingCreationStart; } }
        /// <summary>μ‹μ‘ μ•λ‹λ©”μ΄μ… μ™„λ£ μ—¬λ¶€</summary>
        protected bool isCompletedCreationStart = false;
        /// <summary>μ‹μ‘ μ•λ‹λ©”μ΄μ… μ¤‘μΈμ§€ μ—¬λ¶€</summary>
        protected bool isPlayingCreationStart = false;
        /// <summary>μ•λ‹λ©”μ΄μ… μ¤‘λ‹¨ μ—¬λ¶€</summary>
        protected bool isBreakCreationStart = false;

        /// <summary>μ‹μ‘ μ•λ‹λ©”μ΄μ… μƒνƒ</summary>
        public Action OnCompletedCreationTime { get; set; }
        /// <summary>μ‹μ‘ μ•λ‹λ©”μ΄μ… ν”λ μ΄ μ¤‘μΈμ§€ μ—¬λ¶€</summary>
        public bool IsPlayingCreationTime { get { return isPlayingCreationTime; } }
        /// <summary>μ‹μ‘ μ•λ‹λ©”μ΄μ… μ™„λ£ μ—¬λ¶€</summary>
        protected bool isCompletedCreationTime = false;
        /// <summary>μ‹μ‘ μ•λ‹λ©”μ΄μ… μ¤‘μΈμ§€ μ—¬λ¶€</summary>
        protected bool isPlayingCreationTime = false;
        /// <summary>κ²°κ³Ό λ‹¨κ³„λ΅ λ°”λ€λ”μ§€ μ—¬λ¶€</summary>
        protected bool isChangeStateCreationResult = false;
        /// <summary>μ‹κ°„ μ¤‘λ‹¨ μ—¬λ¶€</summary>
        protected bool isBreakCreationTime = false;

        /// <summary>μ‹μ‘ μ•λ‹λ©”μ΄μ… μƒνƒ</summary>
        public Action OnCompletedCreationResult { get; set; }
        /// <summary>μ‹μ‘ μ•λ‹λ©”μ΄μ… ν”λ μ΄ μ¤‘μΈμ§€ μ—¬λ¶€</summary>
        public bool IsPlayingCreationResult { get { return isPlayingCreationResult; } }
        /// <summary>μ‹μ‘ μ•λ‹λ©”μ΄μ… μ™„λ£ μ—¬λ¶€</summary>
        protected bool isCompletedCreationResult = false;
        /// <summary>μ‹μ‘ μ•λ‹λ©”μ΄μ… μ¤‘μΈμ§€ μ—¬λ¶€</summary>
        protected bool isPlayingCreationResult = false;
        /// <summary>κ²°κ³Ό μ• λ‹λ©”μ΄μ… μƒνƒ</summary>
        protected CreationState CreationResultState { get; set; }

        /// <summary>κ²°κ³Όν™”λ©΄ λ° μƒμ  ν™”λ©΄ λ„κΈ° λκ°μ΄ λλ” μ‹κ°„λ§λ‹¤ νΈμ¶ν•΄μ•Ό ν•λ” ν•¨μ</summary>
        public Action<float> CallBackDeltaTime { get; set; }
        /// <summary>λ„κΈ° λκ°μ΄ λλ” μ‹κ°„ μ•λ‹λ©”μ΄μ… μ¤‘μ§€ μ—¬λ¶€</summary>
        public bool IsStopDeltaTime { get; set; } = false; // λ” μ΄μƒ νΈμ¶λμ§€ μ•κ² μ¤‘μ§€

        /// <summary>
        /// The panel supplies the balloon image and its sprites, the face marker, the spine root
        /// and the scene world used below, so those paths need it to be non-null.
        /// </summary>
        public CreationAnimBase(CreationsPanel creationPanel)
        {
            this.creationPanel = creationPanel;
        }

        /// <summary>
        /// Clear sets this flag. A load that is still awaiting checks it through IsKeepGoing, which
        /// resets it to false and abandons creating characters for that one load.
        /// </summary>
        public bool IsChangeSceneFlag { get; set; } = false;

        /// <summary>
        /// True while any of the four phase coroutines has its playing flag set.
        /// </summary>
        public bool IsPlaying()
        {
            return IsPlayingCreationWalk || IsPlayingCreationResult || IsPlayingCreationStart || IsPlayingCreationTime;
        }

        /// <summary>λ©”μΈ μ½”λ¦­ μΊλ¦­ν„°</summary>
        public Spine.Unity.SkeletonAnimation Character { get; set; } = null;
        /// <summary>μ„λΈ μ½”λ¦­ μΊλ¦­ν„°</summary>
        public Spine.Unity.SkeletonAnimation SubCharacter { get; set; } = null;
        /// <summary>μ½”λ¦­ μ• λ‹λ©”μ΄μ… μ‹κ°„</summary>
        protected float SpineAnimationTime
        {
            get
            {
                // Reads the first track entry of the main character's Spine state; with no
                // character or an empty first track the property yields 0.
                var track = Character?.state.Tracks.FirstOrDefault();
                if (track != null)
                    return track.AnimationTime;
                return 0.0f;
            }
        }

        /// <summary>ν„μ¬ μ• λ‹λ©”μ΄μ… μƒνƒ</summary>
        public CreationState AnimationStatus { get { return animationState; } }

        protected abstract string[] SpineAnimationNames { get; set; }

        /// <summary>μ›”λ“ λ° μΊλ¦­ν„° μΊλ¦­μ… μ„μΉ</summary>
        protected virtual Vector3 WalkEndPos { get; set; } = new Vector3(2f, -2.1f, 0f);
        /// <summary>μ„λΈ μ½”λ¦­ μΊλ¦­μ… μ„μΉ</summary>
        protected Vector3 SubDifferencePos { get; set; } = new Vector3(2f, 0f, 0f);
        /// <summary>μ›”λ“ μ°Ύμ•„λ¥΄ ν¬μ μΊλ¦­μ… μ„μΉ</summary>
        protected Vector3 WorkingPos { get { return new Vector3(-0.1f, 0.2f); } }
        /// <summary>μ½”λ¦­ μΊλ¦­μ… μΊλ¦­μ… μ„μΉ</summary>
        protected Vector3 UnitCenterPos { get { return new Vector3(-0.5f, 2.25f); } }
        protected string SuccessEffectName { get { return "ef_99_1000"; } }
        /// <summary>
        /// Upper bound, in seconds of elapsed state time, of the window starting at 6 in which
        /// UpdateBalloonPosition shows and pulses the start balloon.
        /// </summary>
        public readonly float BalloonAnimationStartLimit = 12f;
        protected Vector3 baseScale = Vector3.one * 0.7f;
        /// <summary>
        /// Maps each state to its initialize/update callbacks. Entries are added with
        /// Dictionary.Add, which throws on a key already present, so a phase setup must run on a
        /// dictionary that does not yet hold its states.
        /// </summary>
        protected Dictionary<CreationState, CreationAnimInfo> animation = new Dictionary<CreationState, CreationAnimInfo>();
        /// <summary>
        /// These images are destroyed and the list emptied when the start phase is broken off.
        /// </summary>
        public List<Image> MaterialImages { get; set; } = new List<Image>();
        /// <summary>
        /// Registered effects from AddCreationParticle; each entry owns at most one live instance
        /// at a time.
        /// </summary>
        private List<CreationParticle> CreationParticles = new List<CreationParticle>();
        /// <summary>
        /// Controllers started by PlayLoopSe, kept so StopLoopSe can stop them all at once.
        /// </summary>
        private List<ISoundController> loopSeControllers = new List<ISoundController>();

        /// <summary>
        /// Indexed by the numeric value of CreationState in GetSubSpineAnimationName, so the order
        /// must follow the enum's values, and a state value of 5 or more would be out of range.
        /// </summary>
        protected string[] SpineSubAnimationNames { get; set; } = new string[] { "walk_quiet", "stand", "item", "feeling_up", "feeling_down" };

        /// <summary>
        /// Play methods call each phase's Initialize method first and its Set method second; the
        /// Set methods are where subclasses add entries to the animation dictionary.
        /// </summary>
        protected abstract void SetCreationStartAnimation();
        protected abstract void InitializeCreationStart();
        protected abstract void InitializeCreationTime();
        protected abstract void SetCreationTimeAnimation(bool isFromTheStart);

        protected abstract void InitializeCreationResult();
        protected abstract void SetCreationResultAnimation();

        protected abstract string GetSpineAnimationName(CreationState status);
        /// <summary>
        /// The walk and start states here call this with isLoop true and the default sub options.
        /// </summary>
        protected abstract void SetPlayAnimationState(bool isLoop = false, bool isPlaySub = true, bool isSubStand = false);

        /// <summary>
        /// Destroys the main character and raises the scene-change flag so an in-flight load drops
        /// its result, then stops particles and looping sounds.
        /// </summary>
        public void Clear()
        {
            DestroyCharacter();

            IsChangeSceneFlag = true;
            EndCreationParticles();

            StopLoopSe();
        }

        /// <summary>
        /// Loads the clip through the AudioManager singleton, builds a looping controller and
        /// records it. A loop started here plays until StopLoopSe runs, which happens on time-phase
        /// completion, result start or Clear.
        /// </summary>
        protected void PlayLoopSe(string clipName, float volume = 1f)
        {
            var clip = SingletonMonoBehaviour<AudioManager>.Instance.LoadSystemSe(clipName);
            var seController = SingletonMonoBehaviour<AudioManager>.Instance.MakeSeController(clip);

            seController.Volume = volume;
            seController.Loop = true;
            seController.Play();

            loopSeControllers.Add(seController);
        }

        /// <summary>
        /// Stops each controller, then empties the list so a second call finds nothing to stop.
        /// </summary>
        protected void StopLoopSe()
        {
            foreach (var seController in loopSeControllers)
            {
                seController.Stop();
            }

            loopSeControllers.Clear();
        }

        /// <summary>
        /// Any existing main and sub characters have their skeleton data cleared and their objects
        /// destroyed before loading. The unit id is stored in the field because both loaders read
        /// it from there rather than from a parameter.
        /// </summary>
        public async Task LoadUnitDataAsync(long unitId, int variationNo, Action<Spine.Unity.SkeletonAnimation, bool> callBack = null)
        {
            if (Character != null)
            {
                Character.skeletonDataAsset.Clear();
                GameObject.Destroy(Character.gameObject);
            }
            if (SubCharacter != null)
            {
                SubCharacter.skeletonDataAsset.Clear();
                GameObject.Destroy(SubCharacter.gameObject);
            }
            this.unitId = unitId;

            if (UnitService.Instance.IsTwoForOneUnit(unitId))
            {
                await LoadUnitsData(variationNo, callBack);
            }
            else
            {
                await LoadUnitData(variationNo, callBack);
            }
        }

        /// <summary>
        /// Returns false exactly once after Clear raised the flag, consuming it so the next load
        /// proceeds normally.
        /// </summary>
        private bool IsKeepGoing()
        {
            if (IsChangeSceneFlag)
            {
                IsChangeSceneFlag = false;
                return false;
            }

            return true;
        }

        /// <summary>
        /// The scene may have been cleared during the await, so the result is checked with
        /// IsKeepGoing before an instance is made. The callback runs with true before position,
        /// loop and walk animation are set, so those assignments override anything the callback
        /// sets for them.
        /// </summary>
        public async Task LoadUnitData(int variationNo, Action<Spine.Unity.SkeletonAnimation, bool> callBack = null)
        {
            var instance = await SingletonMonoBehaviour<SpineAnimationManager>.Instance.LoadUnitAnimationAsync(unitId, variationNo);
            if (!IsKeepGoing())
            {
                return;
            }

            SetCharacter(instance, (animation) =>
            {
                Character = animation;
                callBack?.Invoke(Character, true);
                Character.transform.localPosition = WalkEndPos;
                Character.loop = true;
                Character.AnimationName = GetSpineAnimationName(CreationState.Walk);
            });
        }

        /// <summary>
        /// Indexes 0 and 1 of the loaded list, so it needs at least two instances. The one with the
        /// smaller x becomes the main character, and ties go to index 0. Example: prefab x values
        /// -1 and 1.5 give main index 0 and sub index (0 + 1) % 2 = 1.
        /// </summary>
        public async Task LoadUnitsData(int variationNo, Action<Spine.Unity.SkeletonAnimation, bool> callBack = null)
        {
            var instances = await SingletonMonoBehaviour<SpineAnimationManager>.Instance.LoadUnitAnimationsAsync(unitId, variationNo);

            if (!IsKeepGoing())
            {
                return;
            }

            int mainIndex = instances[0].transform.localPosition.x <= instances[1].transform.localPosition.x ? 0 : 1;

            SetCharacter(instances[mainIndex], (animation) =>
            {
                Character = animation;
                callBack?.Invoke(Character, true);
                Character.transform.localPosition = WalkEndPos;
                Character.loop = true;
                Character.AnimationName = GetSpineAnimationName(CreationState.Walk);
            });

            SetCharacter(instances[(mainIndex + 1) % 2], (animation) =>
            {
                SubCharacter = animation;
                callBack?.Invoke(SubCharacter, false);
                // SetCharacter has already reset the sub's scale to one, so unless the callback
                // changed it this is 1 divided by the first prefab's x scale. The gap is then the
                // prefabs' x distance times that ratio. Example: prefab scale 0.5 and x values -1
                // and 1 give 2 * 2 = 4, placing the sub at WalkEndPos plus (4, 0, 0).
                float scaleDif = SubCharacter.gameObject.transform.localScale.x / instances[0].transform.localScale.x;
                float posDifX = Math.Abs(instances[0].transform.localPosition.x - instances[1].transform.localPosition.x) * scaleDif;
                SubDifferencePos = new Vector3(posDifX, 0f, 0f);

                SubCharacter.transform.localPosition = WalkEndPos + SubDifferencePos;
                SubCharacter.loop = true;
                SubCharacter.AnimationName = GetSpineAnimationName(CreationState.Walk);
            });
        }

        /// <summary>
        /// Instantiates a copy of the loaded object, resets its scale to one and hands its
        /// SkeletonAnimation component to the delegate, which both callers here supply.
        /// </summary>
        private void SetCharacter(GameObject original, Action<Spine.Unity.SkeletonAnimation> setCharacter = null)
        {
            var instance = UnityEngine.Object.Instantiate(original);

            instance.transform.localScale = Vector3.one;

            setCharacter.Invoke(instance.GetComponent<Spine.Unity.SkeletonAnimation>());
        }

        /// <summary>
        /// Only the main character is destroyed here and its reference set to null; particles are
        /// ended as well, since bone-attached ones were created as its children.
        /// </summary>
        public void DestroyCharacter()
        {
            if (Character != null)
            {
                Character.skeletonDataAsset.Clear();
                GameObject.Destroy(Character.gameObject);
                Character = null;
            }

            EndCreationParticles();
        }

        /// <summary>
        /// Toggles between Initialize and Update. OnInitialize calls it to start updates, and
        /// OnUpdate calls it after changing state so the next frame runs the new state's
        /// OnInitialize.
        /// </summary>
        protected void ToNextCallState()
        {
            callState = callState == CallStatus.Initialize ? CallStatus.Update : CallStatus.Initialize;
        }

        /// <summary>
        /// Color and scale are reset to white and one on every call, then adjusted per state. In
        /// Start the balloon is shown only while time is between 6 and 12 seconds and pulses with
        /// per = 1 + sin(2t) * 0.2, which ranges over 0.8 to 1.2. Lerp clamps per to 1, so alpha
        /// stays 1 for per of 1 and above. Example at t = 6: sin(12) is about -0.536, so per is
        /// about 0.893, alpha about 0.925 and scale about 0.536.
        /// </summary>
        public void UpdateBalloonPosition(float time)
        {
            creationPanel.BalloonImage.color = Color.white;
            creationPanel.BalloonImage.transform.localScale = Vector3.one;

            switch (AnimationStatus)
            {
                case CreationState.Start:
                    if (time >= 6 && time <= BalloonAnimationStartLimit)
                    {
                        ShowBalloon(CreationState.Start, true);

                        var per = 1f + Mathf.Sin(time * 2f) * 0.2f;

                        var balloonColor = creationPanel.BalloonImage.color;
                        balloonColor.a = Mathf.Lerp(0.3f, 1f, per);
                        creationPanel.BalloonImage.color = balloonColor;

                        creationPanel.BalloonImage.transform.localScale = Vector3.one * (per * 0.6f);
                    }
                    else
                    {
                        ShowBalloon(CreationState.Start, false);
                    }
                    break;
                case CreationState.Success:
                    ShowBalloon(CreationState.Success, true);
                    break;
                case CreationState.Failure:
                    ShowBalloon(CreationState.Failure, true);
                    break;
                default:
                    ShowBalloon(CreationState.Start, false);
                    break;
            }

            // The balloon follows the face marker (1.5 left, 1 up, z 0) every frame while the last
            // state was Start, Success or Failure, and once on the first call or on entering any
            // other state.
            if (!prevBalloonState.HasValue || prevBalloonState != AnimationStatus || prevBalloonState == CreationState.Start || prevBalloonState == CreationState.Success || prevBalloonState == CreationState.Failure)
            {
                var faceMarkerPosition = creationPanel.CookingMainSpineWorld.FaceMarker.transform.position;
                creationPanel.BalloonImage.transform.position = new Vector3(faceMarkerPosition.x - 1.5f, faceMarkerPosition.y + 1f, 0f);

                prevBalloonState = AnimationStatus;
            }
        }

        /// <summary>
        /// Acts only when the requested visibility differs from the current one. With no character
        /// the balloon is forced hidden. Otherwise the sprite is chosen for Start, Success or
        /// Failure, the balloon is shown or hidden and sized to the sprite. Because all of this is
        /// skipped while visibility is unchanged, the sprite changes only on a visibility switch.
        /// </summary>
        private void ShowBalloon(CreationState state, bool show)
        {
            if (creationPanel.BalloonImage.gameObject.activeSelf != show)
            {
                if (Character == null)
                {
                    creationPanel.BalloonImage.gameObject.SetActive(false);
                }
                else
                {
                    creationPanel.BalloonImage.gameObject.SetActive(show);
                }

                if (Character == null)
                {
                    creationPanel.BalloonImage.gameObject.SetActive(false);
                }
                else
                {
                    switch (state)
                    {
                        case CreationState.Start:
                            creationPanel.BalloonImage.sprite = creationPanel.BalloonStart;
                            break;
                        case CreationState.Success:
                            creationPanel.BalloonImage.sprite = creationPanel.BalloonSuccess;
                            break;
                        case CreationState.Failure:
                            creationPanel.BalloonImage.sprite = creationPanel.BalloonFailure;
                            break;
                    }

                    creationPanel.BalloonImage.gameObject.SetActive(show);
                    creationPanel.BalloonImage.SetNativeSize();
                }
            }
        }

        /// <summary>
        /// Clears completion left from a previous run; PlayCreationWalkAnimation does not mark walk
        /// complete, so without this reset its loop could exit at once.
        /// </summary>
        private void InitializeCreationWalk()
        {
            isCompletedCreationWalk = false;
        }

        /// <summary>
        /// The walk starts at x 15, y -3 and lasts 3 seconds. Neither animationState nor callState
        /// is set in this method, so the walk runs only if they are already Walk and Initialize
        /// when the coroutine starts.
        /// </summary>
        private void SetCreationWalkAnimation()
        {
            var startPos = new Vector3(15, -3f, 0f);
            var walkTime = 3f;

            animation.Add(CreationState.Walk, new CreationAnimInfo()
            {
                OnInitialize = () =>
                {
                    Character.transform.localPosition = startPos;
                    if (SubCharacter != null)
                    {
                        SubCharacter.transform.localPosition = startPos + SubDifferencePos;
                    }

                    SetPlayAnimationState(true);
                    ToNextCallState();
                },
                OnUpdate = (time) =>
                {
                    // Vector3.Lerp clamps its fraction, so past 3 seconds the position stays at
                    // WalkEndPos. Example: with the default WalkEndPos, at 1.5 seconds x = 15 + (2
                    // - 15) * 0.5 = 8.5 and y = -3 + 0.9 * 0.5 = -2.55.
                    Character.transform.localPosition = Vector3.Lerp(startPos, WalkEndPos, time / walkTime);
                    if (SubCharacter != null)
                    {
                        SubCharacter.transform.localPosition = Vector3.Lerp(startPos + SubDifferencePos, WalkEndPos + SubDifferencePos, time / walkTime);
                    }

                    // Switching to Start and toggling back to Initialize makes the next frame run
                    // Start's OnInitialize, which sets the walk phase complete and ends the
                    // coroutine.
                    if (time >= walkTime)
                    {
                        SetAnimationState(CreationState.Start);
                        ToNextCallState();
                    }
                }
            });

            animation.Add(CreationState.Start, new CreationAnimInfo()
            {
                OnInitialize = () =>
                {
                    SetPlayAnimationState(true);
                    ToNextCallState();
                    isCompletedCreationWalk = true;
                }
            });
        }

        /// <summary>
        /// Marks the other phases complete so their coroutines finish, then rebuilds the walk
        /// states and drives them frame by frame.
        /// </summary>
        public IEnumerator PlayCreationWalkAnimation()
        {
            StopAnimation(false, true, true, true);

            InitializeCreationWalk();
            SetCreationWalkAnimation();

            float time = 0f;
            var realTimeSinceStart = Time.realtimeSinceStartup;

            isPlayingCreationWalk = true;

            while (true)
            {
                // While no character exists the reference timestamp is not advanced, so the first
                // frame with a character adds the whole wait to time; a state still in Initialize
                // resets it to zero anyway.
                if (Character == null)
                {
                    yield return null;
                    continue;
                }

                // Accumulates real seconds between frames from realtimeSinceStartup, so pausing
                // via timeScale does not stop the sequence.
                var t = Time.realtimeSinceStartup;
                time += t - realTimeSinceStart;
                realTimeSinceStart = t;

                if (animation.ContainsKey(animationState))
                {
                    switch (callState)
                    {
                        case CallStatus.Initialize:
                            // Resetting here makes OnUpdate and the balloon see seconds since the
                            // current state began, not since the phase began.
                            time = 0f;
                            animation[animationState].OnInitialize?.Invoke();
                            break;
                        case CallStatus.Update:
                            animation[animationState].OnUpdate?.Invoke(time);
                            break;
                    }
                }

                UpdateBalloonPosition(time);

                // Checked after the callbacks, so a completion set during this frame exits without
                // another yield.
                if (isCompletedCreationWalk)
                {
                    break;
                }

                yield return null;
            }

            // The callback is cleared after invoking, so each subscription fires at most once.
            isPlayingCreationWalk = false;
            OnCompletedCreationWalk?.Invoke();
            OnCompletedCreationWalk = null;
        }

        /// <summary>
        /// Looks up a common prefab by name and silently skips unknown names. A particle registered
        /// without a bone is placed at WorkingPos under the spine root when played.
        /// </summary>
        protected void AddCreationParticle(string name)
        {
            var prefab = SingletonMonoBehaviour<ParticleSystemManager>.Instance.FindCommon(name);
            if (prefab == null)
            {
                return;
            }

            CreationParticles.Add(new CreationParticle
            {
                prefab = prefab
            });
        }

        /// <summary>
        /// Registers a particle that follows the named bone of the main character, offset in bone
        /// space.
        /// </summary>
        protected void AddCreationParticle(string name, string boneName, Vector3 offset)
        {
            var prefab = SingletonMonoBehaviour<ParticleSystemManager>.Instance.FindCommon(name);
            if (prefab == null)
            {
                return;
            }

            CreationParticles.Add(new CreationParticle
            {
                prefab = prefab,
                boneName = boneName,
                offset = offset
            });
        }

        /// <summary>
        /// Each particle's Play destroys its previous instance first, so restarting does not pile
        /// up copies.
        /// </summary>
        public void StartCreationParticles()
        {
            foreach (var particle in CreationParticles)
            {
                particle.Play(this);
            }
        }

        /// <summary>
        /// Destroys live instances but keeps the registrations, so StartCreationParticles can play
        /// them again.
        /// </summary>
        public void EndCreationParticles()
        {
            foreach (var particle in CreationParticles)
            {
                particle.Stop();
            }
        }

        /// <summary>
        /// Pairs a registered prefab and its placement with the single instance currently alive.
        /// </summary>
        private class CreationParticle
        {
            public ParticleSystem prefab;
            public ParticleSystem ps;

            public string boneName;
            public Vector3 offset;

            /// <summary>
            /// Always removes the previous instance, and creates a new one only when particle
            /// effects are enabled in the options. Free particles are parented to the spine root
            /// with localPosition set afterwards, so WorkingPos is relative to that root.
            /// </summary>
            public void Play(CreationAnimBase anim)
            {
                Stop();

                if (!OptionService.Instance.OptionData.IsEnabledParticleSystem)
                {
                    return;
                }

                if (string.IsNullOrEmpty(boneName))
                {
                    ps = UnityEngine.Object.Instantiate(prefab);
                    anim.creationPanel.SceneModel.World.SetGroup(ps.transform, SceneWorld.Group.Effect);
                    ps.transform.SetParent(anim.creationPanel.CookingMainSpineWorld.SpineAnimationRoot);
                    ps.transform.localPosition = anim.WorkingPos;
                }
                else
                {
                    // The bone path needs a live main character, since the instance becomes its
                    // child and follows its skeleton.
                    ps = UnityEngine.Object.Instantiate(prefab, anim.Character.transform);
                    anim.creationPanel.SceneModel.World.SetGroup(ps.transform, SceneWorld.Group.Effect);

                    var boneFollower = ps.gameObject.AddComponent<BoneFollowerEx>();
                    boneFollower.boneName = boneName;
                    boneFollower.localPositionInBoneSpace = offset;
                    boneFollower.skeletonRenderer = anim.Character;
                    boneFollower.Initialize();
                    // Calling Initialize and then LateUpdate directly snaps the effect onto the
                    // bone immediately rather than on the follower's next regular update.
                    boneFollower.LateUpdate();
                }
            }

            /// <summary>
            /// Destroy takes effect at the end of the frame; nulling the reference lets Play and
            /// repeated Stop calls treat the slot as empty at once.
            /// </summary>
            public void Stop()
            {
                if (ps != null)
                {
                    GameObject.Destroy(ps.gameObject);
                    ps = null;
                }
            }
        }

        /// <summary>
        /// Same frame loop as the walk phase with an added break check. isBreakCreationStart is not
        /// reset in this method, so any reset has to come from InitializeCreationStart.
        /// </summary>
        public IEnumerator PlayCreationStartAnimation()
        {
            StopAnimation(true, false, true, true);
            InitializeCreationStart();
            SetCreationStartAnimation();
            isPlayingCreationStart = true;

            float time = 0f;
            var realTimeSinceStart = Time.realtimeSinceStartup;

            while (true)
            {
                if (Character == null)
                {
                    yield return null;
                    continue;
                }

                // Exits without invoking or clearing OnCompletedCreationStart;
                // OnBreakCreationStartAnimation has already cleared the playing flag.
                if (isBreakCreationStart)
                {
                    yield break;
                }

                var t = Time.realtimeSinceStartup;
                time += t - realTimeSinceStart;
                realTimeSinceStart = t;

                if (animation.ContainsKey(animationState))
                {
                    switch (callState)
                    {
                        case CallStatus.Initialize:
                            time = 0f;
                            animation[animationState].OnInitialize?.Invoke();
                            break;
                        case CallStatus.Update:
                            animation[animationState].OnUpdate?.Invoke(time);
                            break;
                    }
                }

                UpdateBalloonPosition(time);

                if (isCompletedCreationStart)
                {
                    break;
                }

                yield return null;
            }

            isPlayingCreationStart = false;

            OnCompletedCreationStart?.Invoke();
            OnCompletedCreationStart = null;
        }

        /// <summary>
        /// Destroys and forgets the material images, then flags the start coroutine to exit on its
        /// next frame with a character, skipping its completion callback.
        /// </summary>
        public virtual void OnBreakCreationStartAnimation()
        {
            if (MaterialImages != null)
            {
                foreach (var img in MaterialImages)
                {
                    GameObject.Destroy(img.gameObject);
                }
                MaterialImages.Clear();
            }

            isPlayingCreationStart = false;
            isBreakCreationStart = true;
        }

        /// <summary>
        /// Resets its own break flag, unlike the start phase. isFromTheStart is only passed through
        /// to the subclass setup.
        /// </summary>
        public IEnumerator PlayCreationTimeAnimation(bool isFromTheStart)
        {
            StopAnimation(true, true, false, true);
            InitializeCreationTime();
            SetCreationTimeAnimation(isFromTheStart);
            isPlayingCreationTime = true;
            isBreakCreationTime = false;

            float time = 0f;
            var realTimeSinceStart = Time.realtimeSinceStartup;

            while (true)
            {
                if (Character == null)
                {
                    yield return null;
                    continue;
                }

                // A break clears the playing flag but skips StopLoopSe and the completion
                // callback, which run only on normal completion.
                if (isBreakCreationTime)
                {
                    isPlayingCreationTime = false;
                    yield break;
                }

                var t = Time.realtimeSinceStartup;
                time += t - realTimeSinceStart;
                realTimeSinceStart = t;

                if (animation.ContainsKey(animationState))
                {
                    switch (callState)
                    {
                        case CallStatus.Initialize:
                            time = 0f;
                            animation[animationState].OnInitialize?.Invoke();
                            break;
                        case CallStatus.Update:
                            animation[animationState].OnUpdate?.Invoke(time);
                            break;
                    }
                }

                UpdateBalloonPosition(time);

                if (isCompletedCreationTime)
                {
                    break;
                }

                yield return null;
            }

            // Loop sounds started during this phase are stopped before the completion callback
            // runs.
            StopLoopSe();

            isPlayingCreationTime = false;

            OnCompletedCreationTime?.Invoke();
            OnCompletedCreationTime = null;
        }

        /// <summary>
        /// Only raises the flag; reading and resetting it is left to the subclass's time states.
        /// </summary>
        public void OnChangeStateCreationResult()
        {
            isChangeStateCreationResult = true;
        }

        /// <summary>
        /// The time coroutine sees this on its next frame with a character and exits through the
        /// break path.
        /// </summary>
        public void OnStopCreationTime()
        {
            isBreakCreationTime = true;
        }

        /// <summary>
        /// Marks the other phases complete and stops loop sounds. It stores the result state before
        /// the subclass setup so InitializeCreationResult and SetCreationResultAnimation can read
        /// it.
        /// </summary>
        public IEnumerator PlayCreationResultAnimation(CreationState creationResultState)
        {
            StopAnimation(true, true, true, false);
            StopLoopSe();

            CreationResultState = creationResultState;

            InitializeCreationResult();
            SetCreationResultAnimation();

            // The time loop checks its break flag before its completion flag. With Failure, a
            // still-running time coroutine exits without OnCompletedCreationTime; otherwise it
            // runs one more update and then completes with the callback.
            if (creationResultState == CreationState.Failure)
            {
                isBreakCreationTime = true;
            }

            isPlayingCreationResult = true;

            float time = 0f;
            var realTimeSinceStart = Time.realtimeSinceStartup;

            while (true)
            {
                if (Character == null)
                {
                    yield return null;
                    continue;
                }

                var t = Time.realtimeSinceStartup;
                time += t - realTimeSinceStart;
                realTimeSinceStart = t;

                if (animation.ContainsKey(animationState))
                {
                    switch (callState)
                    {
                        case CallStatus.Initialize:
                            time = 0f;
                            animation[animationState].OnInitialize?.Invoke();
                            break;
                        case CallStatus.Update:
                            animation[animationState].OnUpdate?.Invoke(time);
                            break;
                    }
                }

                UpdateBalloonPosition(time);

                if (isCompletedCreationResult)
                {
                    break;
                }

                yield return null;
            }

            isPlayingCreationResult = false;

            OnCompletedCreationResult?.Invoke();
            OnCompletedCreationResult = null;
        }

        /// <summary>
        /// Reports real seconds between frames to CallBackDeltaTime until IsStopDeltaTime is set.
        /// The first report is near zero because it is measured from this coroutine's own start.
        /// Since the stop check follows the callback, the callback runs once more on the frame the
        /// stop is seen.
        /// </summary>
        public IEnumerator DeltaTimeCroutine()
        {
            IsStopDeltaTime = false;
            var realTimeSinceStart = Time.realtimeSinceStartup;

            while (true)
            {
                var t = Time.realtimeSinceStartup;
                var deltaTime = t - realTimeSinceStart;
                realTimeSinceStart = t;

                CallBackDeltaTime?.Invoke(deltaTime);

                if (IsStopDeltaTime)
                {
                    yield break;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Sets the completion flag for each selected phase. A running coroutine for that phase
        /// exits at the end of its next iteration that has a character, invoking its completion
        /// callback. Each Play method passes false for its own phase.
        /// </summary>
        void StopAnimation(bool walkAnimation = true, bool startAnimation = true, bool timeAnimation = true, bool resultAnimation = true)
        {
            if (walkAnimation)
            { isCompletedCreationWalk = true; }

            if (startAnimation)
            { isCompletedCreationStart = true; }

            if (timeAnimation)
            { isCompletedCreationTime = true; }

            if (resultAnimation)
            { isCompletedCreationResult = true; }
        }

        /// <summary>
        /// Only acts while showing Success or Failure. It completes the result coroutine, which
        /// then fires OnCompletedCreationResult, and returns the character to a looping Start
        /// animation.
        /// </summary>
        public virtual void CancelResultAnitmation()
        {
            if (animationState == CreationState.Success || animationState == CreationState.Failure)
            {
                isCompletedCreationResult = true;
                SetAnimationState(CreationState.Start);
                SetPlayAnimationState(true);
            }
        }

        /// <summary>
        /// Changes only the dictionary key; callers toggle callState themselves so the new state's
        /// OnInitialize runs.
        /// </summary>
        protected void SetAnimationState(CreationState state)
        {
            animationState = state;
        }

        /// <summary>
        /// Uses the enum's numeric value as the index; a state whose value is 2 maps to "item".
        /// </summary>
        protected string GetSubSpineAnimationName(CreationState status)
        {
            return SpineSubAnimationNames[(int)status];
        }

        /// <summary>
        /// Returns when there is no sub character or the caller opts out. The completion handler is
        /// removed first so it never stacks. "stand" loops and other motions play once. "item"
        /// subscribes the handler that returns the sub to standing when it finishes.
        /// </summary>
        protected void SetPlaySubAnimationState(bool isPlaySub, bool isSubStand)
        {
            if (SubCharacter == null || !isPlaySub)
            {
                return;
            }

            SubCharacter.AnimationState.Complete -= OnCompleteSubMotion;

            string animationName = isSubStand ? "stand" : GetSubSpineAnimationName(animationState);

            SubCharacter.loop = animationName == "stand";
            SubCharacter.AnimationName = animationName;
            if (animationName == "item")
            {
                SubCharacter.AnimationState.Complete += OnCompleteSubMotion;
            }
        }

        /// <summary>
        /// Complete fires at the end of each loop too, so the handler unsubscribes itself before
        /// switching to a looping stand.
        /// </summary>
        protected void OnCompleteSubMotion(Spine.TrackEntry entry)
        {
            SubCharacter.AnimationState.Complete -= OnCompleteSubMotion;

            SubCharacter.loop = true;
            SubCharacter.AnimationName = "stand";
        }
    }

    /// <summary>
    /// Callback pair for one state. Both members are optional, since the loops invoke them with
    /// null checks.
    /// </summary>
    public class CreationAnimInfo
    {
        public Action OnInitialize { get; set; }
        public Action<float> OnUpdate { get; set; }
    }
}
