/*
 * Plays a cooking character's creation sequence in three phases: start, creation time and result.
 * Each Set…Animation method clears the inherited animation table and fills it with entries keyed
 * by CreationState, each holding an OnInitialize and an OnUpdate callback. The matching
 * Initialize… method resets the phase flags and picks the entry to begin from. In the start phase,
 * a timed clip table run by the panel's UI animation controller fades material images in above a
 * target point, pulls them back, drives them into the target and destroys them. The result phase
 * keeps the cooking loop, then plays the success or failure animation, then returns to Start.
 * Shared state is MaterialImages, Character.timeScale and two stored particle handles.
 */
using General;
using Gemini.Creation.Animation.Base;
using Gemini.Resource.Sound;
using GeServerAgent.Model.Entity.Define;
using Spine;
using Spine.Unity;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Creation.Animation
{
    public class CookingAnimation : CreationAnimBase
    {
        /// <summary>
        /// Handle returned by PlayCommonParticleSystem for the main character's success effect. It
        /// is passed to StopParticleSystem when the result ends or is cancelled.
        /// </summary>
        private int _resultAnitmationParticle;
        /// <summary>
        /// Same kind of handle for SubCharacter. It is set and stopped only when SubCharacter is
        /// not null.
        /// </summary>
        private int _resultSubAnitmationParticle;

        /// <summary>
        /// Indexed by the numeric value of CreationState in GetSpineAnimationName, so the order
        /// must match the enum.
        /// </summary>
        protected override string[] SpineAnimationNames { get; set; } = { "walk_quiet", "stand", "cooking", "feeling_up", "feeling_down"};

        public CookingAnimation(CreationsPanel creationPanel) : base(creationPanel)
        {
            // Registers the looping particle with the bone name "hand_R" and an offset of (0.4,
            // -0.9). The second particle is registered by name only.
            AddCreationParticle("ef_98_994_loop_s", "hand_R", new Vector3(0.4f, -0.9f));
            AddCreationParticle("ef_98_999");
        }

        /// <summary>
        /// Stops the start animation early: material images are destroyed and the character speed
        /// reset from the 0.1 slow-down.
        /// </summary>
        public override void OnBreakCreationStartAnimation()
        {
            // MaterialImages may be null here, so it is checked before destroying. Clearing it
            // also makes the final clip's destroy loop run over an empty list.
            if (MaterialImages != null)
            {
                foreach (var item in MaterialImages)
                {
                    UnityEngine.Object.Destroy(item.gameObject);
                }
                MaterialImages.Clear();
            }

            if (Character != null)
            {
                Character.timeScale = 1f;
            }
            // Marks the start as broken rather than completed; isCompletedCreationStart is left as
            // it was.
            isPlayingCreationStart = false;
            isBreakCreationStart = true;
        }

        protected override void SetCreationStartAnimation()
        {
            // Removes the entries of any earlier phase, so only this phase's states can be
            // initialized or updated.
            animation.Clear();
            // Each clip gets a LimitTime and a callback that uses val as an interpolation factor.
            // A clip with an empty callback only fills its time, so it acts as a pause between
            // steps. A clip with a LimitTime of zero acts as a single step.
            var clipTable = new List<AnimationData>();

            clipTable.Add(new AnimationData()
            {
                LimitTime = 0f,
                Clip = (val) =>
                {
                    var unitVoiceSettingInstance = VoiceSetting.CreateInstance(unitId.ToString(), VoiceType.Special);
                    unitVoiceSettingInstance.PlayVoice();
                    // Switches the state to CreationTime before the clip table runs. The character
                    // starts its cooking animation while the materials are still appearing.
                    SetAnimationState(CreationState.CreationTime);
                    SetPlayAnimationState();
                }
            });

            clipTable.Add(new AnimationData()
            {
                LimitTime = 0.3f,
                Clip = (val) =>
                {
                }
            });

            clipTable.Add(new AnimationData()
            {
                LimitTime = 0f,
                Clip = (val) =>
                {
                    // Slows the character while the materials appear; it is reset to 1 in the
                    // final clip and when the start is broken off.
                    Character.timeScale = 0.1f;
                }
            });

            // Divisor for spreading the materials. With four images length is 3, so the x offsets
            // are 0.5 × (i − 1.5), running from −0.75 to 0.75.
            var length = MaterialImages.Count;
            // With one image, length stays 1 and its x offset is 0.5 × (0 − 0.5) = −0.25. With no
            // images the loop below never runs.
            if (length > 1)
            {
                length--;
            }

            var materialRange = new Vector3(0.5f, 1.4f, 0f);
            var targetPos = new Vector3(0 ,-1.2f, 0f);

            for (int ii = 0; ii < MaterialImages.Count; ii++)
            {
                // Copies the index so each clip lambda captures its own value and not the shared
                // loop variable.
                int i = ii;
                // Each image is hidden until its own clip makes it visible, so the images appear
                // one after another, 0.15 s apart.
                MaterialImages[i].gameObject.SetActive(false);
                // Height above the target stays between 1.4 + 0.5·sin(1) and 1.4 + 0.5·sin(2),
                // giving a slight arc.
                var addValue = materialRange.y + (Mathf.Sin(1 + (float)i / length) * 0.5f);
                // The position is set in world space, relative to targetPos, which is also the
                // point the images later converge on.
                MaterialImages[i].transform.position = targetPos + new Vector3(materialRange.x * (ii - length / 2f), addValue, 0f);
                // This sound is played while the table is being built, once per image, not inside
                // the clip.
                AudioManager.Instance.PlaySe("se_588", 1f, false);
                clipTable.Add(new AnimationData
                {
                    LimitTime = 0.15f,
                    Clip = (val) =>
                    {
                        // Activates the image on its first update; later updates skip the call.
                        if (!MaterialImages[i].gameObject.activeSelf)
                        {
                            MaterialImages[i].gameObject.SetActive(true);
                        }
                        // Grows the image from 0.1 of unit scale to baseScale and fades it from
                        // transparent to opaque over the 0.15 s.
                        MaterialImages[i].transform.localScale = Vector3.Lerp((Vector3.one * 0.1f), baseScale, val);
                        var col = MaterialImages[i].color;
                        col.a = Mathf.Lerp(0f, 1f, val);
                        MaterialImages[i].color = col;
                    }
                });
            }

            // Holds the fully shown materials for one second before they move.
            clipTable.Add(new AnimationData()
            {
                LimitTime = 1f,
                Clip = (val) =>
                {
                }
            });

            clipTable.Add(new AnimationData()
            {
                LimitTime = 0.2f,
                Clip = (val) =>
                {
                    // The step is fixed per update, so the total pull-back depends on how many
                    // updates fall within the 0.2 s.
                    foreach (var materialImage in MaterialImages)
                    {
                        var pos = materialImage.transform.position;
                        // Moves each image 0.03 per update away from the target, a short pull-back
                        // before the plunge.
                        pos -= Vector3.Normalize(targetPos - pos) * 0.03f;
                        materialImage.transform.position = pos;
                    }
                }
            });

            clipTable.Add(new AnimationData()
            {
                LimitTime = 0.5f,
                Clip = (val) =>
                {
                }
            });

            clipTable.Add(new AnimationData()
            {
                LimitTime = 0.3f,
                Clip = (val) =>
                {
                    foreach (var materialImage in MaterialImages)
                    {
                        var pos = materialImage.transform.position;
                        // The direction is recomputed each update from the current position, so
                        // each image keeps heading at targetPos.
                        var move = Vector3.Normalize(targetPos - pos);
                        // Moves in fixed 0.3 steps until within 0.1 of the target, then eases in
                        // so it does not overshoot.
                        if (Vector3.Magnitude(targetPos - pos) >= 0.1f)
                        {
                            pos += (move * 0.3f);
                        }
                        else
                        {
                            pos = Vector3.Lerp(pos, targetPos, val);
                        }

                        materialImage.transform.position = pos;
                        // Shrinks the images from baseScale towards 0.2 of unit scale as they
                        // reach the target.
                        materialImage.transform.localScale = Vector3.Lerp(baseScale, (Vector3.one * 0.2f), val);
                    }
                }
            });

            clipTable.Add(new AnimationData()
            {
                LimitTime = 0f,
                Clip = (val) =>
                {
                    // Images are destroyed once the sequence ends; the list is cleared so a break
                    // call does not destroy them again.
                    if (MaterialImages != null)
                    {
                        foreach (var item in MaterialImages)
                        {
                            UnityEngine.Object.Destroy(item.gameObject);
                        }
                        MaterialImages.Clear();
                    }
                    // Restores normal character speed after the 0.1 set in the third clip.
                    Character.timeScale = 1f;
                }
            });

            // A new local is made on each call, and both entries below capture it. Every start
            // sequence therefore begins with the flag false.
            bool isAnimComp = false;
            animation.Add(CreationState.Start, new CreationAnimInfo
            {
                OnInitialize = () =>
                {
                    // Completion is signalled through isAnimComp, which the CreationTime update
                    // polls to start the particles.
                    creationPanel.UIAnimController.PlayAnimation(() => { isAnimComp = true; }, clipTable.ToArray());
                    // The call-state advance happens as soon as the clips are started, not when
                    // they finish.
                    ToNextCallState();
                }
            });

            animation.Add(CreationState.CreationTime, new CreationAnimInfo
            {
                OnInitialize = () =>
                {
                    ToNextCallState();
                    // The looping cooking sounds start when the start sequence reaches the
                    // CreationTime entry.
                    PlayLoopSe("se_553", 1f);
                    PlayLoopSe("se_552", 0.75f);
                },
                OnUpdate = (time) =>
                {
                    // The walk only moves during the first 0.3 s. The lerp factor time/0.2 goes
                    // past 1 after 0.2 s, so the character snaps to the end position.
                    if (time <= 0.3f)
                    {
                        Character.transform.localPosition = Vector3.Lerp(Character.transform.localPosition, WalkEndPos, time / 0.2f);
                        if (SubCharacter != null)
                        {
                            SubCharacter.transform.localPosition = Vector3.Lerp(SubCharacter.transform.localPosition, WalkEndPos + SubDifferencePos, time / 0.2f);
                        }
                    }

                    if (isAnimComp)
                    {
                        // Particles start only after the whole clip table has finished, not when
                        // creation time begins.
                        StartCreationParticles();
                        isCompletedCreationStart = true;
                        ToNextCallState();
                    }
                }
            });
        }

        protected override void InitializeCreationStart()
        {
            // Clears all three start flags so a previous run's completion or break does not carry
            // over.
            isChangeStateCreationResult = false;
            isCompletedCreationStart = false;
            isBreakCreationStart = false;

            // The start phase begins from the Start entry, whose OnInitialize launches the clip
            // table.
            animationState = CreationState.Start;
            callState = CallStatus.Initialize;
        }

        protected override void InitializeCreationTime()
        {
            // Resets the creation-time flags before the phase runs again.
            isCompletedCreationTime = false;
            isChangeStateCreationResult = false;
            isBreakCreationTime = false;

            animationState = CreationState.CreationTime;
            callState = CallStatus.Initialize;
        }

        protected override void SetCreationTimeAnimation(bool isFromTheStart)
        {
            // This phase has only the CreationTime entry. It does not replay the start clips or
            // the walk.
            animation.Clear();

            animation.Add(CreationState.CreationTime, new CreationAnimInfo
            {
                OnInitialize = () =>
                {
                    PlayLoopSe("se_553", 1f);
                    PlayLoopSe("se_552", 0.75f);
                    // Loops the cooking animation and passes isFromTheStart both as isPlaySub and
                    // as isSubStand.
                    SetPlayAnimationState(true, isFromTheStart, isFromTheStart);
                    StartCreationParticles();
                    ToNextCallState();
                },
                OnUpdate = (time) =>
                {
                    // Creation time ends only once the result state has been switched in from
                    // outside.
                    if (isChangeStateCreationResult)
                    {
                        // Only sets the completion flag; it does not advance the call state or
                        // change the animation.
                        isCompletedCreationTime = true;
                    }
                }
            });
        }

        protected override void InitializeCreationResult()
        {
            // Only the result flag is reset; the other phase flags are left as they are.
            isCompletedCreationResult = false;

            // The result sequence starts from the CreationTime entry and only then moves on to the
            // success or failure entry.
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
                    // Loops cooking on the main character only; isPlaySub is false.
                    SetPlayAnimationState(true, false, false);
                    StartCreationParticles();
                    ToNextCallState();
                },
                OnUpdate = (time) =>
                {
                    // Keeps the cooking loop for one second before the result is shown.
                    if (time >= 1f)
                    {
                        if (CreationResultState == CreationState.Success)
                        {
                            // Only a success gets this sound; other results go straight to the
                            // particle stop.
                            SingletonMonoBehaviour<AudioManager>.Instance.PlaySe("se_503", 1f, false);
                        }
                        EndCreationParticles();
                        // Hands over to the entry keyed by CreationResultState, added below.
                        SetAnimationState(CreationResultState);
                        ToNextCallState();
                    }
                }
            });

            // The key is read when the table is built, so CreationResultState must already hold
            // the result when this method runs.
            animation.Add(CreationResultState, new CreationAnimInfo
            {
                OnInitialize = () =>
                {
                    // Plays the result animation once, since loop is false, and lets the sub
                    // character play too.
                    SetPlayAnimationState(false, true, false);
                    EndCreationParticles();

                    if (CreationResultState == CreationState.Success)
                    {
                        // The handle is stored so the update below and CancelResultAnitmation can
                        // stop the effect.
                        _resultAnitmationParticle = creationPanel.SceneModel.World.PlayCommonParticleSystem(SuccessEffectName, UnitCenterPos, Character.transform);
                        if (SubCharacter != null)
                        {
                            _resultSubAnitmationParticle = creationPanel.SceneModel.World.PlayCommonParticleSystem(SuccessEffectName, UnitCenterPos, SubCharacter.transform);
                        }
                        var unitVoiceSettingInstance = VoiceSetting.CreateInstance(unitId.ToString(), VoiceType.Special2);
                        unitVoiceSettingInstance.PlayVoice();
                    }
                    else
                    {
                        // Any result other than Success is treated as failure and uses the
                        // Special4 voice.
                        var unitVoiceSettingInstance = VoiceSetting.CreateInstance(unitId.ToString(), VoiceType.Special4);
                        unitVoiceSettingInstance.PlayVoice();
                    }
                    ToNextCallState();
                },
                OnUpdate = (time) =>
                {
                    // Waits for the current track's animation time plus one second; with no track
                    // it waits one second.
                    var main = Character.state.Tracks.FirstOrDefault();
                    // Recomputed on every update. For example, if the first track reads an
                    // AnimationTime of 1.5, the entry ends once time reaches 2.5.
                    var afterCallSecond = 1f;
                    var height = 0f;
                    if (main != null)
                    {
                        height = main.AnimationTime;
                        afterCallSecond += height;
                    }
                    if (time >= afterCallSecond)
                    {
                        creationPanel.SceneModel.World.StopParticleSystem(_resultAnitmationParticle);
                        if (SubCharacter != null)
                        {
                            creationPanel.SceneModel.World.StopParticleSystem(_resultSubAnitmationParticle);
                        }
                        ToNextCallState();
                        // Returns to the Start state and loops it, so the character idles after
                        // the result.
                        SetAnimationState(CreationState.Start);
                        SetPlayAnimationState(true, true, false);
                        // Completion is flagged only after the particles have been stopped and the
                        // animation reset.
                        isCompletedCreationResult = true;
                        EndCreationParticles();
                    }
                }
            });
        }

        /// <summary>
        /// Also stops the result particles for both characters after the base cancel.
        /// </summary>
        public override void CancelResultAnitmation()
        {
            // Creation particles are ended before the base cancel, and both result effects are
            // stopped after it.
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
            // The enum value is used directly as the index, so a state outside 0–4 throws
            // IndexOutOfRangeException.
            return SpineAnimationNames[(int)status];
        }

        protected override void SetPlayAnimationState(bool isLoop = false, bool isPlaySub = true, bool isSubStand = false)
        {
            // The loop flag is set before the name is assigned, so it applies to the animation
            // started below.
            Character.loop = isLoop;

            var name = GetSpineAnimationName(animationState);
            // When the name is unchanged, a different animation is set first (stand or walk_quiet)
            // so setting the same name again restarts it.
            if (Character.AnimationName == name)
            {
                // For example, if the state value is 2 and cooking is already set, play becomes 0.
                // "walk_quiet" is set first, then "cooking", which restarts the animation.
                var play = (int)animationState;
                if (play >= 1)
                {
                    play = 0;
                }
                else
                {
                    play = 1;
                }
                Character.AnimationName = GetSpineAnimationName((CreationState)play);
            }
            Character.AnimationName = name;
            // The sub character is handled by the base method, using the isPlaySub and isSubStand
            // flags passed in.
            SetPlaySubAnimationState(isPlaySub, isSubStand);
        }
    }
}
