/*
 * Drives the crafting scene's character through three phases (start, crafting time and result),
 * each rebuilt as a table of CreationAnimInfo entries keyed by CreationState. The start phase
 * chains timed UI clips: material icons fade in on an arc, pause, then fly down into one point and
 * are destroyed, while the character is slowed to a tenth of normal speed. A captured completion
 * flag from the UI clip player lets the CreationTime update start the creation particles once that
 * chain ends. The result phase waits one second, switches to the success or failure animation and
 * voice, and then returns the character to the Start animation.
 */
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using Gemini.Creation.Animation.Base;
using Gemini.Resource.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Creation.Animation
{
    public class CraftAnimation : CreationAnimBase
    {
        /// <summary>
        /// Handles returned by PlayCommonParticleSystem for the success effect on the main and sub
        /// character; -1 until a success result plays one, and passed back to StopParticleSystem.
        /// </summary>
        int _resultAnitmationParticle = -1;
        int _resultSubAnitmationParticle = -1;

        /// <summary>
        /// Indexed by casting a CreationState to int in GetSpineAnimationName, so the array order
        /// must match the enum values.
        /// </summary>
        protected override string[] SpineAnimationNames { get; set; } = 
        { "walk_quiet", "stand", "making", "feeling_up", "feeling_down" };

        /// <summary>
        /// Registers the looping and one-shot creation particle effects by name, so
        /// StartCreationParticles and EndCreationParticles can act on them.
        /// </summary>
        public CraftAnimation(CreationsPanel creationPanel) : base(creationPanel)
        {
            AddCreationParticle("ef_98_994_loop");
            AddCreationParticle("ef_98_1002");
        }

        /// <summary>
        /// Undoes what the start sequence leaves behind when it is interrupted: destroys the flying
        /// icons and restores the character speed that the third start clip set to 0.1.
        /// </summary>
        public override void OnBreakCreationStartAnimation()
        {
            if (MaterialImages != null)
            {
                foreach (var materialImage in MaterialImages)
                {
                    Object.Destroy(materialImage.gameObject);
                }
                MaterialImages.Clear();
            }

            if (Character != null)
            {
                Character.timeScale = 1;
            }

            isPlayingCreationStart = false;
            isBreakCreationStart = true;
        }

        protected override void SetCreationStartAnimation()
        {
            // Builds one ordered clip list that the UI animation controller plays as a single
            // chain; each entry's Clip receives a progress value, and zero-length entries act as
            // one-shot steps.
            animation.Clear();

            List<AnimationData> clipTable = new List<AnimationData>();
            clipTable.Add(new AnimationData
            {
                LimitTime = 0,
                Clip = _ =>
                {
                    // First step: walk-start voice, then the CreationTime animation played once
                    // rather than looped.
                    var voiceSetting = VoiceSetting.CreateInstance(unitId.ToString(), VoiceType.WalkStart);
                    voiceSetting.PlayVoice();

                    SetAnimationState(CreationState.CreationTime);
                    SetPlayAnimationState(false);
                }
            });
            // Empty clip used as a 0.3 wait before the icons appear.
            clipTable.Add(new AnimationData
            {
                LimitTime = .3f,
                Clip = _ =>
                {
                }
            });
            clipTable.Add(new AnimationData
            {
                LimitTime = 0f,
                Clip = _ =>
                {
                    // Slows the character to a tenth of normal speed while the icons animate; the
                    // last clip restores it to 1.
                    Character.timeScale = 0.1f;
                }
            });

            var spreadDivisor = MaterialImages.Count;
            // With more than one icon, spreadDivisor is count minus one, so i - spreadDivisor/2 centres the row on x =
            // 0. For 3 icons the x offsets are -0.5, 0 and 0.5.
            if (spreadDivisor > 1) spreadDivisor--;
            // x holds the 0.5 horizontal spacing and y the 1.4 base height above targetPos, the
            // point every icon later flies into.
            var distanceXBase = new Vector3(0.5f, 1.4f, 0);
            var targetPos = new Vector3(0, -1.2f, 0);
            for (var i = 0; i < MaterialImages.Count; i++)
            {
                var index = i;
                // Icons start hidden so they appear one by one as their own clip begins.
                MaterialImages[index].gameObject.SetActive(false);
                // Vertical offset follows a sine of 1 + index/spreadDivisor, so the icons sit on a gentle
                // arc above the workshop. With 3 icons spreadDivisor is 2, giving sin(1), sin(1.5) and
                // sin(2) times 0.5 added to 1.4.
                var distanceY = distanceXBase.y + Mathf.Sin(1 + index / (float)spreadDivisor) * 0.5f;
                MaterialImages[index].transform.position = targetPos + new Vector3(distanceXBase.x * (i - (spreadDivisor / 2f)), distanceY, 0);

                // Runs while the table is being built, once per icon, not inside a clip.
                SingletonMonoBehaviour<AudioManager>.Instance.PlaySe("se_588", 1, false);
                clipTable.Add(new AnimationData
                {
                    LimitTime = .15f,
                    Clip = val =>
                    {
                        if (!MaterialImages[index].gameObject.activeSelf)
                        {
                            MaterialImages[index].gameObject.SetActive(true);
                        }
                        // As val goes from 0 to 1 the icon grows from a tenth of unit scale to
                        // baseScale and its alpha rises from 0 to 1.
                        MaterialImages[index].transform.localScale = Vector3.Lerp(Vector3.one * 0.1f, baseScale, val);
                        var color = MaterialImages[index].color;
                        color.a = Mathf.Lerp(0f, 1f, val);
                        MaterialImages[index].color = color;
                    }
                });
            }

            // Holds the finished arc for a full-length clip before the icons move.
            clipTable.Add(new AnimationData
            {
                LimitTime = 1,
                Clip = _ =>
                {
                }
            });

            // Filled by the next clip at playback time, so each fly-in lerps from where the icon
            // actually sits after its pop-in, not from values read during setup.
            var materialImageTable = new Dictionary<Image, Vector3>();

            clipTable.Add(new AnimationData
            {
                LimitTime = 0,
                Clip = _ =>
                {
                    foreach (var materialImage in MaterialImages)
                    {
                        materialImageTable.Add(materialImage, materialImage.transform.position);
                    }
                }
            });
            for (var i = 0; i < MaterialImages.Count; i++)
            {
                var index = i;
                clipTable.Add(new AnimationData
                {
                    LimitTime = .15f,
                    Clip = val =>
                    {
                        var materialImg = MaterialImages[index];
                        var firstPos = materialImageTable[materialImg];
                        // The inner Lerp moves x toward the target 1.5 times as fast and clamps,
                        // reaching it at val = 2/3, while y still lerps linearly; the outer Lerp
                        // then pulls toward targetPos, so the icon swings inward before dropping.
                        // At val 0.5 the inner x is 75% of the way there.
                        materialImg.transform.position = Vector3.Lerp(new Vector3(Mathf.Lerp(firstPos.x, targetPos.x, val * 1.5f), firstPos.y, firstPos.z), targetPos, val);
                        // Shrinks from baseScale to a fifth of unit scale during the flight.
                        materialImg.transform.localScale = Vector3.Lerp(baseScale, Vector3.one * 0.2f, val);

                    }
                });
            }
            // Final one-shot step removes the icons and returns the character to normal speed.
            clipTable.Add(new AnimationData
            {
                LimitTime = 0,
                Clip = _ =>
                {
                    if (MaterialImages != null)
                    {
                        foreach (var materialImage in MaterialImages)
                        {
                            Object.Destroy(materialImage.gameObject);
                        }
                        MaterialImages.Clear();
                    }

                    Character.timeScale = 1;
                }
            });

            // Captured by the closures below: set by the clip chain's completion callback and
            // polled by the CreationTime update.
            var isAnimComp = false;
            animation.Add(CreationState.Start, new CreationAnimInfo
            {
                OnInitialize = () =>
                {
                    creationPanel.UIAnimController.PlayAnimation(() =>
                    {
                        isAnimComp = true;
                    }
                    , clipTable.ToArray());
                    // Advances the call state right after starting the chain, so Start does not
                    // wait for the clips to finish.
                    ToNextCallState();
                }
            });
            animation.Add(CreationState.CreationTime, new CreationAnimInfo
            {
                OnInitialize = () =>
                {
                    ToNextCallState();
                    PlayLoopSe("se_554", 1);
                },
                OnUpdate = time =>
                {
                    // Vector3.Lerp clamps t, so with t = time / 0.2 the character reaches
                    // WalkEndPos by 0.2 and stays there until updates stop moving it after 0.3.
                    // Each frame lerps from the current position, so the walk eases out.
                    if (time <= 0.3f)
                    {
                        Character.transform.localPosition = Vector3.Lerp(Character.transform.localPosition, WalkEndPos, time / 0.2f);
                        if (SubCharacter != null)
                        {
                            SubCharacter.transform.localPosition = Vector3.Lerp(SubCharacter.transform.localPosition, WalkEndPos + SubDifferencePos, time / 0.2f);
                        }
                    }

                    // Stays in CreationTime until the clip chain reports completion; only then do
                    // the particles start and the start phase count as completed.
                    if (!isAnimComp) return;

                    StartCreationParticles();
                    isCompletedCreationStart = true;
                    ToNextCallState();
                    return;
                }
            });
        }

        /// <summary>
        /// Resets the start-phase flags and points the state machine at the Start entry's
        /// initialize step.
        /// </summary>
        protected override void InitializeCreationStart()
        {
            isChangeStateCreationResult = false;
            isCompletedCreationStart = false;
            isBreakCreationStart = false;
            animationState = CreationState.Start;
            callState = CallStatus.Initialize;
        }

        protected override void InitializeCreationTime()
        {
            isCompletedCreationTime = false;
            isChangeStateCreationResult = false;
            isBreakCreationTime = false;
            animationState = CreationState.CreationTime;
            callState = CallStatus.Initialize;
        }
        /// <summary>
        /// isFromTheStart is passed as both isPlaySub and isSubStand, controlling the sub character
        /// when crafting resumes.
        /// </summary>
        protected override void SetCreationTimeAnimation(bool isFromTheStart)
        {
            animation.Clear();

            animation.Add(CreationState.CreationTime, new CreationAnimInfo
            {
                OnInitialize = () =>
                {
                    PlayLoopSe("se_554", 1);
                    SetPlayAnimationState(true, isFromTheStart, isFromTheStart);
                    StartCreationParticles();
                    ToNextCallState();
                },
                OnUpdate = _ =>
                {
                    // Completion of this phase depends only on isChangeStateCreationResult, a flag
                    // set outside these methods.
                    if (isChangeStateCreationResult)
                    {
                        isCompletedCreationTime = true;
                    }
                }
            });
        }

        protected override void InitializeCreationResult()
        {
            isCompletedCreationResult = false;
            // Starts the result phase on the CreationTime entry, which is the first entry
            // SetCreationResultAnimation registers.
            animationState = CreationState.CreationTime;
            callState = CallStatus.Initialize;
        }
        protected override void SetCreationResultAnimation()
        {
            animation.Clear();

            animation.Add(CreationState.CreationTime, new CreationAnimInfo
            {
                OnInitialize = () =>
                {
                    SetPlayAnimationState(true, false);
                    StartCreationParticles();
                    ToNextCallState();
                },
                OnUpdate = time =>
                {
                    // Keeps the crafting loop running for one second before switching to the
                    // result state, playing the success sound only on success.
                    if (time >= 1)
                    {
                        if (CreationResultState == CreationState.Success)
                        {
                            SingletonMonoBehaviour<AudioManager>.Instance.PlaySe("se_503", 1, false);
                        }

                        EndCreationParticles();
                        SetAnimationState(CreationResultState);
                        ToNextCallState();
                    }
                }
            });
            // Keyed by whatever CreationResultState holds, so the same entry serves success and
            // failure.
            animation.Add(CreationResultState, new CreationAnimInfo
            {
                OnInitialize = () =>
                {
                    SetPlayAnimationState();
                    EndCreationParticles();
                    if (CreationResultState == CreationState.Success)
                    {
                        // Success particles attach to each character's transform; their handles
                        // are kept for stopping later.
                        _resultAnitmationParticle = creationPanel.SceneModel.World.PlayCommonParticleSystem(SuccessEffectName, UnitCenterPos, Character.transform);
                        if (SubCharacter != null)
                        {
                            _resultSubAnitmationParticle = creationPanel.SceneModel.World.PlayCommonParticleSystem(SuccessEffectName, UnitCenterPos, SubCharacter.transform);
                        }
                        var voiceSetting = VoiceSetting.CreateInstance(unitId.ToString(), VoiceType.Success);
                        voiceSetting.PlayVoice();
                    }
                    else
                    {
                        var voiceSetting = VoiceSetting.CreateInstance(unitId.ToString(), VoiceType.Failure);
                        voiceSetting.PlayVoice();
                    }
                    ToNextCallState();
                },
                OnUpdate = time =>
                {
                    // Waits for the current Spine track's AnimationTime plus one second. With a
                    // 2.5 track the result holds until 3.5; with no track it holds for 1.
                    var currentTrack = Character.state.Tracks.FirstOrDefault();
                    var addTime = 1f;
                    var lenTime = currentTrack != null ? currentTrack.AnimationTime : 0f;
                    if (currentTrack != null)
                    {
                        addTime += lenTime;
                    }

                    if (time >= addTime)
                    {
                        creationPanel.SceneModel.World.StopParticleSystem(_resultAnitmationParticle);
                        if (SubCharacter != null)
                        {
                            creationPanel.SceneModel.World.StopParticleSystem(_resultSubAnitmationParticle);
                        }
                        ToNextCallState();
                        // Returns the character to the looping Start animation once the result has
                        // played.
                        SetAnimationState(CreationState.Start);
                        SetPlayAnimationState(true);
                        isCompletedCreationResult = true;
                        EndCreationParticles();
                    }
                }
            });
        }

        public override void CancelResultAnitmation()
        {
            // Stops the creation particles and both success-effect handles around the base cancel.
            EndCreationParticles();
            base.CancelResultAnitmation();
            creationPanel.SceneModel.World.StopParticleSystem(_resultAnitmationParticle);
            if (SubCharacter != null)
            {
                creationPanel.SceneModel.World.StopParticleSystem(_resultSubAnitmationParticle);
            }
        }

        protected override string GetSpineAnimationName(CreationState status)
        {
            // Throws if the cast value falls outside the five names.
            return SpineAnimationNames[(int)status];
        }

        protected override void SetPlayAnimationState(bool isLoop = false, bool isPlaySub = true, bool isSubStand = false)
        {
            // Loop flag is set before the name changes, so the newly assigned clip uses it.
            Character.loop = isLoop;
            var animationName = GetSpineAnimationName(animationState);
            // When the wanted name is already current, a different name is assigned first, so the
            // wanted one is set as a change rather than the same value: a state cast to 1 or more
            // swaps through index 0, "walk_quiet", and state 0 swaps through index 1, "stand".
            if (Character.AnimationName == animationName)
            {
                var index = (int)animationState;
                if (index >= 1)
                {
                    index = 0;
                }
                else
                {
                    index = 1;
                }
                Character.AnimationName = GetSpineAnimationName((CreationState) index);
            }
            Character.AnimationName = animationName;
            SetPlaySubAnimationState(isPlaySub, isSubStand);
        }
    }
}
