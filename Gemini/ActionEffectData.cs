/*
 * Stores an effect sequence as a Unity asset. The asset holds a tree of steps plus lists of
 * referenced resources that are looked up by position. Each step is a Value whose type picks the
 * defaults its constructor applies and the generic slots its named properties read and write.
 * Callers name steps by their stored ID: FindNode, Attach, RemoveNode and the rest search the tree
 * linearly for that ID, then pass the node's tree index on to the tree. MakeNode and CopyNode draw
 * IDs from the shared serialized nextId counter, and LayoutRect and MoveTree work on each step's
 * windowRect.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Gemini
{
    /// <summary>
    /// エフェクト編集用のデータ
    /// </summary>
    [CreateAssetMenu(menuName = "Gemini/ActionEffectData")]
    public class ActionEffectData : ScriptableObject
    {
        /// <summary>
        /// One step of the effect. Type and ID have no setters, so outside Unity's serializer they
        /// are set only by the constructor, which Copy also goes through. The meaning of every
        /// generic slot below depends on Type.
        /// </summary>
        [System.Serializable]
        public class Value
        {
            /// <summary>
            /// Start is only the field default; the constructor always overwrites it with its type
            /// argument.
            /// </summary>
            [SerializeField]
            ValueType type = ValueType.Start;
            public ValueType Type => type;

            /// <summary>
            /// The step ID that FindNode, Attach, RemoveNode and the other ID-based methods match
            /// against. It is separate from the node's index inside the tree.
            /// </summary>
            [SerializeField]
            int id = 0;
            public int ID => id;

            /// <summary>
            /// Set to 0 by the constructor and carried over by Copy.
            /// </summary>
            [SerializeField]
            float delay = 0.0f;
            /// <summary>
            /// 実行する前の遅延
            /// </summary>
            public float Delay
            {
                get { return this.delay; }
                set { this.delay = value; }
            }

            /// <summary>
            /// ActionEffectData.Attach writes this only when the tree accepts the link; Detach
            /// leaves it as it was.
            /// </summary>
            [SerializeField]
            bool simultaneously = false;
            /// <summary>
            /// 親と同時に実行する
            /// </summary>
            public bool Simultaneously
            {
                get { return this.simultaneously; }
                set { this.simultaneously = value; }
            }

            /// <summary>
            /// These generic slots are shared by every step type. Each type's named properties map
            /// onto them differently; for example, iValue0 is the location for Move but the volume
            /// slot's resource index for SE. Changing which slot a property uses breaks existing
            /// serialized assets.
            /// </summary>
            public string sValue0;
            public string sValue1;

            /// <summary>
            /// bValue0 is the loop flag for SpineAnimation, SpineSkeleton and GoTo, and the enabled
            /// flag for TrailEnable. bValue1 is used only by SpineAnimation_Range.
            /// </summary>
            public bool bValue0;
            public bool bValue1;

            /// <summary>
            /// iValue0 carries a different meaning for almost every type: location, easing,
            /// frequency, track, target ID or resource index. Always read it through the typed
            /// property for the step's Type.
            /// </summary>
            public int iValue0;
            public int iValue1;
            public int iValue2;
            /// <summary>
            /// iValue3 holds the location node ID for Move, ParticleSystem, SpineSkeleton and Mesh,
            /// but the alpha compositing mode for Sprite.
            /// </summary>
            public int iValue3;
            /// <summary>
            /// Only Sprite uses iValue4, for its location node ID, because its iValue3 is already
            /// taken.
            /// </summary>
            public int iValue4;

            public float fValue0;
            public float fValue1;
            /// <summary>
            /// Only SpineAnimation uses fValue2, as the end of its playback range.
            /// </summary>
            public float fValue2;

            /// <summary>
            /// Across Move, Jump, ParticleSystem, Sprite, SpineSkeleton, Mesh and Hit, vValue0 is
            /// the offset and vValue1 the offset radius. Trail instead uses them for its head and
            /// tail bone offsets, and Scale keeps its target scale in vValue0.
            /// </summary>
            public Vector3 vValue0;
            public Vector3 vValue1;

            /// <summary>
            /// The single colour slot, shared by Color, ParticleSystem, Sprite, SpineSkeleton, Mesh
            /// and Trail.
            /// </summary>
            public Color cValue0;

            /// <summary>
            /// Holds a Sprite, an ActionEffectData, a Texture2D or a QuadMeshLoopData, depending on
            /// Type. Each typed property reads it back with an as cast.
            /// </summary>
            public Object obj;
            /// <summary>
            /// Backs the Object property of ParticleSystem, SpineSkeleton and Mesh steps.
            /// </summary>
            public GameObject gameObject;
            /// <summary>
            /// Backs SE_Clip and Voice_Clip.
            /// </summary>
            public AudioClip audioClip;

            /// <summary>
            /// The step's window position and size in the graph layout. MakeNode and CopyNode set
            /// it, LayoutRect tests it for overlaps and MoveTree shifts it.
            /// </summary>
            public Rect windowRect = Rect.zero;

            /// <summary>
            /// Builds a step with the given ID and type and fills the typed fields with that type's
            /// defaults. Start, Delay and End have no Init case and keep the field defaults.
            /// </summary>
            public Value(int id, ValueType type)
            {
                this.id = id;
                this.type = type;

                this.delay = 0;
                this.simultaneously = false;

                // Viberation also has no case here, so like Start, Delay and End it keeps the zero
                // and null field defaults. Each Init sets only the slots its own properties use,
                // and all other slots stay at their defaults.
                switch (type)
                {
                    case ValueType.Speed:
                        InitSpeed();
                        break;
                    case ValueType.Move:
                        InitMove();
                        break;
                    case ValueType.Jump:
                        InitJump();
                        break;
                    case ValueType.Quake:
                        InitQuake();
                        break;
                    case ValueType.Flip:
                        InitFlip();
                        break;
                    case ValueType.Color:
                        InitColor();
                        break;
                    case ValueType.SpineAnimation:
                        InitSpineAnimation();
                        break;
                    case ValueType.SpineAnimationStop:
                        InitSpineAnimationStop();
                        break;
                    case ValueType.ParticleSystem:
                        InitParticleSystem();
                        break;
                    case ValueType.ParticleSystemStop:
                        InitParticleSystemStop();
                        break;
                    case ValueType.Se:
                        InitSE();
                        break;
                    case ValueType.Voice:
                        InitVoice();
                        break;
                    case ValueType.Hit:
                        InitHit();
                        break;
                    case ValueType.Sprite:
                        InitSprite();
                        break;
                    case ValueType.Rotate:
                        InitRotate();
                        break;
                    case ValueType.Scale:
                        InitScale();
                        break;
                    case ValueType.GoTo:
                        InitGoTo();
                        break;
                    case ValueType.Action:
                        InitAction();
                        break;
                    case ValueType.Trail:
                        InitTrail();
                        break;
                    case ValueType.TrailEnable:
                        InitTrailEnable();
                        break;
                    case ValueType.SpineSkeleton:
                        InitSpineSkeleton();
                        break;
                    case ValueType.Mesh:
                        InitMesh();
                        break;
                    case ValueType.DefaultHitSe:
                        InitDefaultHitSE();
                        break;
                    case ValueType.TriggerSe:
                        InitTriggerSE();
                        break;
                    case ValueType.QuadMeshLoop:
                        InitQuadMeshLoop();
                        break;
                    case ValueType.Layer:
                        InitLayer();
                        break;
                }

            }

            /// <summary>
            /// Makes a member-by-member copy under a new ID. windowRect is not copied, so callers
            /// must set it. Object references are shared, not duplicated.
            /// </summary>
            public Value Copy(int id)
            {
                // The constructor runs the type's Init first, and the initializer then overwrites
                // those defaults with the source's values.
                return new Value(id, type)
                {
                    delay = this.delay,
                    simultaneously = this.simultaneously,

                    sValue0 = this.sValue0,
                    sValue1 = this.sValue1,

                    bValue0 = this.bValue0,
                    bValue1 = this.bValue1,

                    iValue0 = this.iValue0,
                    iValue1 = this.iValue1,
                    iValue2 = this.iValue2,
                    iValue3 = this.iValue3,
                    iValue4 = this.iValue4,

                    fValue0 = this.fValue0,
                    fValue1 = this.fValue1,
                    fValue2 = this.fValue2,

                    vValue0 = this.vValue0,
                    vValue1 = this.vValue1,

                    cValue0 = this.cValue0,

                    obj = this.obj,
                    gameObject = this.gameObject,
                    audioClip = this.audioClip
                };
            }

            #region Speed
            /// <summary>
            /// Speed uses only fValue0, starting at 1.
            /// </summary>
            public void InitSpeed()
            {
                this.Speed_Speed = 1.0f;
            }

            public float Speed_Speed
            {
                get { return fValue0; }
                set { fValue0 = value; }
            }
            #endregion

            #region Move
            public void InitMove()
            {
                // The enum is stored as its integer in iValue0. Target is member 4 of
                // LocationType, so iValue0 becomes 4.
                this.Move_Location = LocationType.Target;
                this.Move_Offset = Vector3.zero;
                this.Move_OffsetRadius = Vector3.zero;
                // Move's length shares fValue0 with Speed_Speed, Rotate_Angle and the other types'
                // first float.
                this.Move_Length = 1.0f;
                // The EaseInOut value is stored here through its int cast, while Move_EasingType,
                // a separate field, defaults to None.
                this.Move_Easing = (int)EasingType.EaseInOut;
                this.Move_EasingType = EasingType.None;
                this.Move_TargetID = 0;
                this.Move_LocationNodeID = 0;
            }

            /// <summary>
            /// Casting back from iValue0 accepts any int, so a stored value outside LocationType
            /// reads back as an unnamed enum value rather than failing.
            /// </summary>
            public LocationType Move_Location
            {
                get { return (LocationType)iValue0; }
                set { iValue0 = (int)value; }
            }

            public Vector3 Move_Offset
            {
                get { return vValue0; }
                set { vValue0 = value; }
            }
            public Vector3 Move_OffsetRadius
            {
                get { return vValue1; }
                set { vValue1 = value; }
            }

            public float Move_Length
            {
                get { return fValue0; }
                set { fValue0 = value; }
            }

            /// <summary>
            /// The easing is stored in a float slot and truncated to int when read. This differs
            /// from Rotate and Scale, which keep it in iValue0.
            /// </summary>
            public int Move_Easing
            {
                // The cast truncates toward zero, so a stored 2.7 reads back as 2. Setting from an
                // int stores it exactly.
                get { return (int)fValue1; }
                set { fValue1 = value; }
            }

            /// <summary>
            /// Move_EasingType lives in iValue1 and is independent of Move_Easing, so the two can
            /// disagree.
            /// </summary>
            public EasingType Move_EasingType
            {
                get { return (EasingType)iValue1; }
                set { iValue1 = (int)value; }
            }

            public int Move_TargetID
            {
                // Move keeps its target ID in iValue2 because iValue1 already holds the easing
                // type. Jump, Quake and others use a different slot for their own TargetID.
                get { return iValue2; }
                set { iValue2 = value; }
            }

            public int Move_LocationNodeID
            {
                get { return iValue3; }
                set { iValue3 = value; }
            }
            #endregion

            #region Rotate
            /// <summary>
            /// Rotate keeps its length in fValue1 and its easing in iValue0, while Move uses
            /// fValue0 and fValue1 for those.
            /// </summary>
            public void InitRotate()
            {
                this.Rotate_Angle = 0.0f;
                this.Rotate_Length = 1.0f;
                // With EasingType ordered None, EaseIn, EaseOut, EaseInOut, this stores 3 in
                // iValue0.
                this.Rotate_Easing = (int)EasingType.EaseInOut;
                this.Rotate_EasingType = EasingType.None;
                this.Rotate_TargetID = 0;
            }

            public float Rotate_Angle
            {
                get { return fValue0; }
                set { fValue0 = value; }
            }
            public float Rotate_Length
            {
                get { return fValue1; }
                set { fValue1 = value; }
            }
            public int Rotate_Easing
            {
                get { return iValue0; }
                set { iValue0 = value; }
            }

            public EasingType Rotate_EasingType
            {
                get { return (EasingType)iValue1; }
                set { iValue1 = (int)value; }
            }

            public int Rotate_TargetID
            {
                get { return iValue2; }
                set { iValue2 = value; }
            }
            #endregion

            #region Scale
            /// <summary>
            /// Scale starts at unit scale with a 1-second-style length of 1 in fValue1. No Scale
            /// property uses fValue0.
            /// </summary>
            public void InitScale()
            {
                this.Scale_To = Vector3.one;
                this.Scale_Length = 1.0f;
                this.Scale_Easing = (int)EasingType.EaseInOut;
                this.Scale_EasingType = EasingType.None;
                this.Scale_TargetID = 0;
            }

            /// <summary>
            /// Scale_To shares vValue0 with the offset of other types, so a Scale step copied from
            /// another type's values would keep that vector.
            /// </summary>
            public Vector3 Scale_To
            {
                get { return vValue0; }
                set { vValue0 = value; }
            }

            public float Scale_Length
            {
                get { return fValue1; }
                set { fValue1 = value; }
            }

            public int Scale_Easing
            {
                get { return iValue0; }
                set { iValue0 = value; }
            }

            public EasingType Scale_EasingType
            {
                get { return (EasingType)iValue1; }
                set { iValue1 = (int)value; }
            }

            public int Scale_TargetID
            {
                get { return iValue2; }
                set { iValue2 = value; }
            }
            #endregion

            #region Jump
            /// <summary>
            /// Jump defaults to a height of 2 and a length of 1, stored in fValue1 and fValue0.
            /// </summary>
            public void InitJump()
            {
                this.Jump_Location = LocationType.Target;
                this.Jump_Offset = Vector3.zero;
                this.Jump_OffsetRadius = Vector3.zero;
                this.Jump_Length = 1.0f;
                this.Jump_Height = 2.0f;
                this.Jump_TargetID = 0;
                this.Jump_LocationNodeID = 0;
            }

            public LocationType Jump_Location
            {
                get { return (LocationType)iValue0; }
                set { iValue0 = (int)value; }
            }
            public Vector3 Jump_Offset
            {
                get { return vValue0; }
                set { vValue0 = value; }
            }
            public Vector3 Jump_OffsetRadius
            {
                get { return vValue1; }
                set { vValue1 = value; }
            }

            public float Jump_Length
            {
                get { return fValue0; }
                set { fValue0 = value; }
            }

            public float Jump_Height
            {
                get { return fValue1; }
                set { fValue1 = value; }
            }

            /// <summary>
            /// Jump's target ID sits in iValue1, unlike Move's in iValue2, because Jump has no
            /// easing type. The same property name maps to different slots across types.
            /// </summary>
            public int Jump_TargetID
            {
                get { return iValue1; }
                set { iValue1 = value; }
            }

            public int Jump_LocationNodeID
            {
                get { return iValue2; }
                set { iValue2 = value; }
            }
            #endregion

            #region Quake
            /// <summary>
            /// Quake stores its amplitude 0.5 as a float in fValue1 and its frequency 8 as an int
            /// in iValue0.
            /// </summary>
            public void InitQuake()
            {
                this.Quake_Length = 1.0f;
                this.Quake_Amplitude = 0.5f;
                this.Quake_Frequency = 8;
                this.Quake_TargetID = 0;
            }

            public float Quake_Length
            {
                get { return fValue0; }
                set { fValue0 = value; }
            }

            public float Quake_Amplitude
            {
                get { return fValue1; }
                set { fValue1 = value; }
            }

            public int Quake_Frequency
            {
                get { return iValue0; }
                set { iValue0 = value; }
            }

            public int Quake_TargetID
            {
                get { return iValue1; }
                set { iValue1 = value; }
            }
            #endregion

            #region Color
            /// <summary>
            /// TargetType.Node is member 0, so the TargetType default written here equals the
            /// zeroed slot.
            /// </summary>
            public void InitColor()
            {
                this.Color_Color = Color.white;
                this.Color_Length = 0.25f;
                this.Color_TargetID = 0;
                this.Color_TargetType = TargetType.Node;
            }

            public Color Color_Color
            {
                get { return cValue0; }
                set { cValue0 = value; }
            }

            public float Color_Length
            {
                get { return fValue0; }
                set { fValue0 = value; }
            }

            public int Color_TargetID
            {
                get { return iValue0; }
                set { iValue0 = value; }
            }

            /// <summary>
            /// The target type is kept as an int in iValue1 and cast back on read.
            /// </summary>
            public TargetType Color_TargetType
            {
                get { return (TargetType)iValue1; }
                set { iValue1 = (int)value; }
            }
            #endregion

            #region SpineAnimation
            /// <summary>
            /// SpineAnimation_Name is not set here, so it starts as null from the field default.
            /// Start and End of 0 go with Range set to false.
            /// </summary>
            public void InitSpineAnimation()
            {
                this.SpineAnimation_Loop = false;
                this.SpineAnimation_Track = 0;
                this.SpineAnimation_Speed = 1.0f;
                this.SpineAnimation_Range = false;
                this.SpineAnimation_Start = 0.0f;
                this.SpineAnimation_End = 0.0f;
                this.SpineAnimation_TargetID = 0;
            }

            /// <summary>
            /// The animation name shares sValue0 with bone, path and similar strings of other
            /// types.
            /// </summary>
            public string SpineAnimation_Name
            {
                get { return sValue0; }
                set { sValue0 = value; }
            }

            public bool SpineAnimation_Loop
            {
                get { return bValue0; }
                set { bValue0 = value; }
            }

            public int SpineAnimation_Track
            {
                get { return iValue0; }
                set { iValue0 = value; }
            }

            public float SpineAnimation_Speed
            {
                get { return fValue0; }
                set { fValue0 = value; }
            }

            /// <summary>
            /// Range uses bValue1, and Start and End use fValue1 and fValue2, so these three only
            /// matter together for SpineAnimation.
            /// </summary>
            public bool SpineAnimation_Range
            {
                get { return bValue1; }
                set { bValue1 = value; }
            }

            public float SpineAnimation_Start
            {
                get { return fValue1; }
                set { fValue1 = value; }
            }

            public float SpineAnimation_End
            {
                get { return fValue2; }
                set { fValue2 = value; }
            }

            public int SpineAnimation_TargetID
            {
                get { return iValue1; }
                set { iValue1 = value; }
            }
            #endregion

            #region SpineAnimationStop
            /// <summary>
            /// The stop step's mix duration starts at 0.25 in fValue0 and its track at 0 in
            /// iValue0.
            /// </summary>
            public void InitSpineAnimationStop()
            {
                this.SpineAnimationStop_Track = 0;
                this.SpineAnimationStop_MixDuration = 0.25f;
                this.SpineAnimationStop_TargetID = 0;
            }

            public int SpineAnimationStop_Track
            {
                get { return iValue0; }
                set { iValue0 = value; }
            }

            public float SpineAnimationStop_MixDuration
            {
                get { return fValue0; }
                set { fValue0 = value; }
            }

            public int SpineAnimationStop_TargetID
            {
                get { return iValue1; }
                set { iValue1 = value; }
            }
            #endregion

            #region ParticleSystem
            /// <summary>
            /// ParticleSystem_Object is not set here, so gameObject stays null until assigned. Bone
            /// and Path are both cleared to null.
            /// </summary>
            public void InitParticleSystem()
            {
                this.ParticleSystem_Location = LocationType.Target;
                this.ParticleSystem_Speed = 1.0f;
                this.ParticleSystem_Offset = Vector3.zero;
                this.ParticleSystem_OffsetRadius = Vector3.zero;
                this.ParticleSystem_Bone = null;
                this.ParticleSystem_Color = Color.white;
                this.ParticleSystem_Layer = LayerType.Normal;
                this.ParticleSystem_Path = null;
                // A ResourceIndex of -1 means no resource entry is assigned; the Get*Resource
                // methods return null for it.
                this.ParticleSystem_ResourceIndex = -1;
                this.ParticleSystem_LocationNodeID = 0;
            }

            public GameObject ParticleSystem_Object
            {
                get { return gameObject; }
                set { gameObject = value; }
            }

            public LocationType ParticleSystem_Location
            {
                get { return (LocationType)iValue0; }
                set { iValue0 = (int)value; }
            }

            public float ParticleSystem_Speed
            {
                get { return fValue0; }
                set { fValue0 = value; }
            }

            public Vector3 ParticleSystem_Offset
            {
                get { return vValue0; }
                set { vValue0 = value; }
            }
            public Vector3 ParticleSystem_OffsetRadius
            {
                get { return vValue1; }
                set { vValue1 = value; }
            }

            /// <summary>
            /// ParticleSystem keeps its bone name in sValue0 and its path in sValue1, while Sprite,
            /// Mesh and SpineSkeleton keep their path in sValue0.
            /// </summary>
            public string ParticleSystem_Bone
            {
                get { return sValue0; }
                set { sValue0 = value; }
            }

            public Color ParticleSystem_Color
            {
                get { return cValue0; }
                set { cValue0 = value; }
            }

            public LayerType ParticleSystem_Layer
            {
                get { return (LayerType)iValue1; }
                set { iValue1 = (int)value; }
            }

            public string ParticleSystem_Path
            {
                get { return sValue1; }
                set { sValue1 = value; }
            }

            /// <summary>
            /// Holds -1 by default, which the Get*Resource methods turn into null.
            /// </summary>
            public int ParticleSystem_ResourceIndex
            {
                get { return iValue2; }
                set { iValue2 = value; }
            }

            public int ParticleSystem_LocationNodeID
            {
                get { return iValue3; }
                set { iValue3 = value; }
            }
            #endregion

            #region ParticleSystemStop
            public void InitParticleSystemStop()
            {
                this.ParticleSystemStop_ID = 0;
            }

            /// <summary>
            /// The ID to stop is stored in iValue0 and starts at 0.
            /// </summary>
            public int ParticleSystemStop_ID
            {
                get { return iValue0; }
                set { iValue0 = value; }
            }
            #endregion

            #region Sprite
            /// <summary>
            /// Sprite_Object is not set here, so obj stays null. AlphaCompositingType.Normal is
            /// member 0 and LayerType.Normal is member 0, so both write 0.
            /// </summary>
            public void InitSprite()
            {
                this.Sprite_Location = LocationType.Target;
                this.Sprite_FadeIn = 0.25f;
                this.Sprite_Color = Color.white;
                this.Sprite_Offset = Vector3.zero;
                this.Sprite_OffsetRadius = Vector3.zero;
                this.Sprite_Layer = LayerType.Normal;
                this.Sprite_Path = null;
                this.Sprite_ResourceIndex = -1;
                this.Sprite_AlphaCompositing = AlphaCompositingType.Normal;
                this.Sprite_LocationNodeID = 0;
            }

            /// <summary>
            /// Reading returns null whenever obj holds something other than a Sprite, for example
            /// after the step's slots were filled for another type.
            /// </summary>
            public Sprite Sprite_Object
            {
                get { return obj as Sprite; }
                set { obj = value; }
            }

            public LocationType Sprite_Location
            {
                get { return (LocationType)iValue0; }
                set { iValue0 = (int)value; }
            }

            public float Sprite_FadeIn
            {
                get { return fValue0; }
                set { fValue0 = value; }
            }

            public Color Sprite_Color
            {
                get { return cValue0; }
                set { cValue0 = value; }
            }

            public Vector3 Sprite_Offset
            {
                get { return vValue0; }
                set { vValue0 = value; }
            }
            public Vector3 Sprite_OffsetRadius
            {
                get { return vValue1; }
                set { vValue1 = value; }
            }

            public LayerType Sprite_Layer
            {
                get { return (LayerType)iValue1; }
                set { iValue1 = (int)value; }
            }

            public int Sprite_ResourceIndex
            {
                get { return iValue2; }
                set { iValue2 = value; }
            }

            public string Sprite_Path
            {
                get { return sValue0; }
                set { sValue0 = value; }
            }

            /// <summary>
            /// The compositing mode is kept as an int in iValue3, which pushes Sprite's location
            /// node ID to iValue4.
            /// </summary>
            public AlphaCompositingType Sprite_AlphaCompositing
            {
                get { return (AlphaCompositingType)iValue3; }
                set { iValue3 = (int)value; }
            }

            public int Sprite_LocationNodeID
            {
                get { return iValue4; }
                set { iValue4 = value; }
            }
            #endregion

            #region SpineSkeleton
            /// <summary>
            /// SpineSkeleton shares the Sprite and Mesh slot layout for location, fade-in, colour,
            /// offsets, layer, path and resource index, and adds the animation name in sValue1 and
            /// the loop flag in bValue0.
            /// </summary>
            public void InitSpineSkeleton()
            {
                this.SpineSkeleton_Location = LocationType.Target;
                this.SpineSkeleton_FadeIn = 0.25f;
                this.SpineSkeleton_Color = Color.white;
                this.SpineSkeleton_Offset = Vector3.zero;
                this.SpineSkeleton_OffsetRadius = Vector3.zero;
                this.SpineSkeleton_Layer = LayerType.Normal;
                this.SpineSkeleton_Path = null;
                this.SpineSkeleton_ResourceIndex = -1;
                this.SpineSkeleton_LocationNodeID = 0;
                this.SpineSkeleton_AnimationName = string.Empty;
                this.SpineSkeleton_Loop = false;
            }

            /// <summary>
            /// Backed by the shared gameObject field, which ParticleSystem and Mesh also use.
            /// </summary>
            public GameObject SpineSkeleton_Object
            {
                get { return gameObject; }
                set { gameObject = value; }
            }

            public LocationType SpineSkeleton_Location
            {
                get { return (LocationType)iValue0; }
                set { iValue0 = (int)value; }
            }

            public float SpineSkeleton_FadeIn
            {
                get { return fValue0; }
                set { fValue0 = value; }
            }

            public Color SpineSkeleton_Color
            {
                get { return cValue0; }
                set { cValue0 = value; }
            }

            public Vector3 SpineSkeleton_Offset
            {
                get { return vValue0; }
                set { vValue0 = value; }
            }

            public Vector3 SpineSkeleton_OffsetRadius
            {
                get { return vValue1; }
                set { vValue1 = value; }
            }

            public LayerType SpineSkeleton_Layer
            {
                get { return (LayerType)iValue1; }
                set { iValue1 = (int)value; }
            }

            public string SpineSkeleton_Path
            {
                get { return sValue0; }
                set { sValue0 = value; }
            }

            public int SpineSkeleton_ResourceIndex
            {
                get { return iValue2; }
                set { iValue2 = value; }
            }

            public int SpineSkeleton_LocationNodeID
            {
                get { return iValue3; }
                set { iValue3 = value; }
            }

            public string SpineSkeleton_AnimationName
            {
                get { return sValue1; }
                set { sValue1 = value; }
            }

            public bool SpineSkeleton_Loop
            {
                get { return bValue0; }
                set { bValue0 = value; }
            }
            #endregion

            #region Mesh
            /// <summary>
            /// Mesh has the same slot layout as SpineSkeleton for its shared properties, with no
            /// animation name or loop flag.
            /// </summary>
            public void InitMesh()
            {
                this.Mesh_Location = LocationType.Target;
                this.Mesh_FadeIn = 0.25f;
                this.Mesh_Color = Color.white;
                this.Mesh_Offset = Vector3.zero;
                this.Mesh_OffsetRadius = Vector3.zero;
                this.Mesh_Layer = LayerType.Normal;
                this.Mesh_Path = null;
                this.Mesh_ResourceIndex = -1;
                this.Mesh_LocationNodeID = 0;
            }

            /// <summary>
            /// Backed by the shared gameObject field; Init leaves it null.
            /// </summary>
            public GameObject Mesh_Object
            {
                get { return gameObject; }
                set { gameObject = value; }
            }

            public LocationType Mesh_Location
            {
                get { return (LocationType)iValue0; }
                set { iValue0 = (int)value; }
            }

            public float Mesh_FadeIn
            {
                get { return fValue0; }
                set { fValue0 = value; }
            }

            public Color Mesh_Color
            {
                get { return cValue0; }
                set { cValue0 = value; }
            }

            public Vector3 Mesh_Offset
            {
                get { return vValue0; }
                set { vValue0 = value; }
            }

            public Vector3 Mesh_OffsetRadius
            {
                get { return vValue1; }
                set { vValue1 = value; }
            }

            public LayerType Mesh_Layer
            {
                get { return (LayerType)iValue1; }
                set { iValue1 = (int)value; }
            }

            public string Mesh_Path
            {
                get { return sValue0; }
                set { sValue0 = value; }
            }

            public int Mesh_ResourceIndex
            {
                get { return iValue2; }
                set { iValue2 = value; }
            }

            public int Mesh_LocationNodeID
            {
                get { return iValue3; }
                set { iValue3 = value; }
            }
            #endregion

            #region SE
            /// <summary>
            /// SE_Clip is not set here, so audioClip stays null. The resource index starts at -1,
            /// meaning no entry.
            /// </summary>
            public void InitSE()
            {
                this.SE_Path = null;
                this.SE_Volume = 1.0f;
                this.SE_EndOffset = 0.0f;
                this.SE_ResourceIndex = -1;
            }

            public AudioClip SE_Clip
            {
                get { return audioClip; }
                set { audioClip = value; }
            }

            public string SE_Path
            {
                get { return sValue0; }
                set { sValue0 = value; }
            }

            public float SE_Volume
            {
                get { return fValue0; }
                set { fValue0 = value; }
            }

            /// <summary>
            /// The end offset defaults to 0 and shares fValue1 with Voice_EndOffset's layout.
            /// </summary>
            public float SE_EndOffset
            {
                get { return fValue1; }
                set { fValue1 = value; }
            }

            public int SE_ResourceIndex
            {
                get { return iValue0; }
                set { iValue0 = value; }
            }
            #endregion

            #region Voice
            /// <summary>
            /// Voice uses exactly the SE slot layout: path in sValue0, volume in fValue0, end
            /// offset in fValue1, resource index in iValue0.
            /// </summary>
            public void InitVoice()
            {
                this.Voice_Path = null;
                this.Voice_Volume = 1.0f;
                this.Voice_EndOffset = 0.0f;
                this.Voice_ResourceIndex = -1;
            }

            public AudioClip Voice_Clip
            {
                get { return audioClip; }
                set { audioClip = value; }
            }

            public string Voice_Path
            {
                get { return sValue0; }
                set { sValue0 = value; }
            }

            public float Voice_Volume
            {
                get { return fValue0; }
                set { fValue0 = value; }
            }

            public float Voice_EndOffset
            {
                get { return fValue1; }
                set { fValue1 = value; }
            }

            public int Voice_ResourceIndex
            {
                get { return iValue0; }
                set { iValue0 = value; }
            }
            #endregion

            #region Hit
            /// <summary>
            /// Hit stores its index in iValue0 and its offsets in vValue0 and vValue1, all starting
            /// at 0.
            /// </summary>
            public void InitHit()
            {
                this.Hit_Index = 0;
                this.Hit_Offset = Vector3.zero;
                this.Hit_OffsetRadius = Vector3.zero;
            }

            public int Hit_Index
            {
                get { return iValue0; }
                set { iValue0 = value; }
            }
            public Vector3 Hit_Offset
            {
                get { return vValue0; }
                set { vValue0 = value; }
            }
            public Vector3 Hit_OffsetRadius
            {
                get { return vValue1; }
                set { vValue1 = value; }
            }
            #endregion

            #region Flip
            /// <summary>
            /// Flip's only setting is the target ID in iValue0.
            /// </summary>
            public void InitFlip()
            {
                this.Flip_TargetID = 0;
            }

            public int Flip_TargetID
            {
                get { return iValue0; }
                set { iValue0 = value; }
            }
            #endregion

            #region GoTo
            /// <summary>
            /// GoTo starts with node ID 0, a count of 0 and looping off, in iValue0, iValue1 and
            /// bValue0.
            /// </summary>
            public void InitGoTo()
            {
                this.GoTo_NodeID = 0;
                this.GoTo_Count = 0;
                this.GoTo_Loop = false;
            }

            public int GoTo_NodeID
            {
                get { return iValue0; }
                set { iValue0 = value; }
            }

            /// <summary>
            /// The count shares iValue1 with other types' target IDs and layers.
            /// </summary>
            public int GoTo_Count
            {
                get { return iValue1; }
                set { iValue1 = value; }
            }

            /// <summary>
            /// true : 回せる限りループします
            /// </summary>
            public bool GoTo_Loop
            {
                get { return bValue0; }
                set { bValue0 = value; }
            }
            #endregion

            #region Action
            /// <summary>
            /// Setting Action_File to null clears obj.
            /// </summary>
            public void InitAction()
            {
                this.Action_File = null;
                this.Action_Path = null;
                this.Action_ResourceIndex = -1;
            }

            public ActionEffectData Action_File
            {
                // A mismatched type stored in obj reads back as null instead of throwing, because
                // of the as cast. The same applies to the other obj-backed properties.
                get { return obj as ActionEffectData; }
                set { obj = value; }
            }

            public string Action_Path
            {
                get { return sValue0; }
                set { sValue0 = value; }
            }

            public int Action_ResourceIndex
            {
                get { return iValue0; }
                set { iValue0 = value; }
            }
            #endregion

            #region Trail
            /// <summary>
            /// Trail puts its layer in iValue0 and its alpha compositing in iValue1, the reverse of
            /// Sprite's order. Its layer defaults to Front, where the other types default to
            /// Normal.
            /// </summary>
            public void InitTrail()
            {
                // Clearing the texture sets obj to null.
                this.Trail_Texture = null;
                this.Trail_HeadBone = null;
                this.Trail_HeadBoneOffset = Vector3.zero;
                this.Trail_TailBone = null;
                this.Trail_TailBoneOffset = Vector3.zero;
                this.Trail_Color = Color.white;
                this.Trail_AlphaCompositing = AlphaCompositingType.Normal;
                // The lifetime of 0.2 goes to fValue0 and the speed of 0.1 to fValue1.
                this.Trail_Lifetime = 0.2f;
                this.Trail_Speed = 0.1f;
                this.Trail_Layer = LayerType.Front;
            }

            public Texture2D Trail_Texture
            {
                get { return obj as Texture2D; }
                set { obj = value; }
            }

            public string Trail_HeadBone
            {
                get { return sValue0; }
                set { sValue0 = value; }
            }

            public string Trail_TailBone
            {
                get { return sValue1; }
                set { sValue1 = value; }
            }

            public Vector3 Trail_HeadBoneOffset
            {
                get { return vValue0; }
                set { vValue0 = value; }
            }

            public Vector3 Trail_TailBoneOffset
            {
                get { return vValue1; }
                set { vValue1 = value; }
            }

            public Color Trail_Color
            {
                get { return cValue0; }
                set { cValue0 = value; }
            }

            public AlphaCompositingType Trail_AlphaCompositing
            {
                get { return (AlphaCompositingType)iValue1; }
                set { iValue1 = (int)value; }
            }

            public float Trail_Lifetime
            {
                get { return fValue0; }
                set { fValue0 = value; }
            }

            public float Trail_Speed
            {
                get { return fValue1; }
                set { fValue1 = value; }
            }

            public LayerType Trail_Layer
            {
                get { return (LayerType)iValue0; }
                set { iValue0 = (int)value; }
            }
            #endregion

            #region TrailEnable
            /// <summary>
            /// The node ID defaults to 0 in iValue0 and the flag to false in bValue0.
            /// </summary>
            public void InitTrailEnable()
            {
                this.TrailEnable_NodeID = 0;
                this.TrailEnable_Enabled = false;
            }

            public int TrailEnable_NodeID
            {
                get { return iValue0; }
                set { iValue0 = value; }
            }

            public bool TrailEnable_Enabled
            {
                get { return bValue0; }
                set { bValue0 = value; }
            }
            #endregion

            #region DefaultHitSE
            /// <summary>
            /// Only the volume is kept, in fValue0, starting at 1.
            /// </summary>
            public void InitDefaultHitSE()
            {
                this.DefaultHitSE_Volume = 1.0f;
            }

            public float DefaultHitSE_Volume
            {
                get { return fValue0; }
                set { fValue0 = value; }
            }
            #endregion

            #region TriggerSE
            /// <summary>
            /// Same single-slot layout as DefaultHitSE.
            /// </summary>
            public void InitTriggerSE()
            {
                this.TriggerSE_Volume = 1.0f;
            }

            public float TriggerSE_Volume
            {
                get { return fValue0; }
                set { fValue0 = value; }
            }
            #endregion

            #region QuadMeshLoop
            /// <summary>
            /// Clearing the object sets obj to null. The speed of 1 goes to fValue0 and the target
            /// ID of 0 to iValue0.
            /// </summary>
            public void InitQuadMeshLoop()
            {
                this.QuadMeshLoop_Object = null;
                this.QuadMeshLoop_Speed = 1.0f;
                this.QuadMeshLoop_TargetID = 0;
            }

            public QuadMeshLoopData QuadMeshLoop_Object
            {
                get { return obj as QuadMeshLoopData; }
                set { obj = value; }
            }

            public float QuadMeshLoop_Speed
            {
                get { return fValue0; }
                set { fValue0 = value; }
            }

            public int QuadMeshLoop_TargetID
            {
                get { return iValue0; }
                set { iValue0 = value; }
            }
            #endregion

            #region Layer
            /// <summary>
            /// LayerType.Normal is member 0, so both defaults write 0.
            /// </summary>
            public void InitLayer()
            {
                this.Layer_TargetID = 0;
                this.Layer_Layer = LayerType.Normal;
            }

            public int Layer_TargetID
            {
                get { return iValue0; }
                set { iValue0 = value; }
            }

            public LayerType Layer_Layer
            {
                get { return (LayerType)iValue1; }
                set { iValue1 = (int)value; }
            }
            #endregion
        }

        /// <summary>
        /// One entry of a node resource list, pairing a stored asset path with the referenced
        /// ActionEffectData.
        /// </summary>
        [System.Serializable]
        public class NodeResource
        {
            public string assetPath;
            public ActionEffectData data;
        }

        /// <summary>
        /// Audio entry: asset path plus clip.
        /// </summary>
        [System.Serializable]
        public class AudioClipResource
        {
            public string assetPath;
            public AudioClip data;
        }

        /// <summary>
        /// Sprite entry; besides the path and sprite it carries a colour.
        /// </summary>
        [System.Serializable]
        public class SpriteResource
        {
            public string assetPath;
            public Sprite data;
            public Color color;
        }

        /// <summary>
        /// Shared entry type for the particle system, skeleton animation and mesh lists; it also
        /// carries a colour.
        /// </summary>
        [System.Serializable]
        public class GameObjectResource
        {
            public string assetPath;
            public GameObject data;
            public Color color;
        }

        /// <summary>
        /// Unity serializes enums by integer value, and the Easing properties store the cast int.
        /// Inserting a member before EaseInOut would change what saved values mean.
        /// </summary>
        public enum EasingType
        {
            None,

            EaseIn,
            EaseOut,
            EaseInOut
        }

        /// <summary>
        /// Normal is 0, so a zeroed compositing slot reads as Normal.
        /// </summary>
        public enum AlphaCompositingType
        {
            Normal,
            Add
        }

        /// <summary>
        /// Normal is member 0, so a zeroed layer slot reads as Normal. Layers are stored as ints,
        /// so adding members only at the end keeps saved assets valid.
        /// </summary>
        public enum LayerType
        {
            Normal,
            Back,
            Front,
            UIFront,
            Target,
            // The layers the action players name after the world's groups.
            BackgroundEffect,
            Effect,
            MainCanvasEffect,
            Character,
        }

        /// <summary>
        /// Origin is member 0, so a zeroed location slot reads as Origin, while the Init methods
        /// write Target, which is 4.
        /// </summary>
        public enum LocationType
        {
            Origin,
            User,
            UserLocal,
            UserCenter,

            Target,
            TargetCenter,

            GroupCenter,
            EnemyGroupCenter,

            Center,

            Node,
            NodeLocal,

            Character,
            CharacterLocal,

            // Behind the dot, and behind the relative location.
            DotBack,
            RelativeBack,
        }

        /// <summary>
        /// Node is member 0, the value a zeroed Color_TargetType slot reads as.
        /// </summary>
        public enum TargetType
        {
            Node,
            Target,
            Background,

            GroupWithoutUser,
            GroupWithoutTarget,
            Group,

            EnemyGroupWithoutTarget,
            EnemyGroup,

            AllWithoutUser,
            AllWithoutTarget,
            AllWithoutUserAndTarget,
            All,
        }

        /// <summary>
        /// The type field is serialized as this enum's integer, so inserting a member anywhere but
        /// the end would change the type of existing saved steps. Start is 0, the type field's
        /// default.
        /// </summary>
        public enum ValueType
        {
            Start,
            Delay,
            Speed,
            Move,
            Jump,
            Quake,
            Flip,
            Color,
            SpineAnimation,
            SpineAnimationStop,
            ParticleSystem,
            ParticleSystemStop,
            Se,
            Voice,
            Hit,
            End,
            Sprite,
            Rotate,
            Scale,
            GoTo,
            Action,
            Trail,
            TrailEnable,
            SpineSkeleton,
            Mesh,
            DefaultHitSe,
            TriggerSe,
            QuadMeshLoop,
            Layer,
            // Shakes the target.
            Viberation,
        }

        /// <summary>
        /// This is a concrete subclass of the generic tree, so Unity can serialize it.
        /// </summary>
        [System.Serializable]
        public class Tree : SerializableTree<Value> { }

        /// <summary>
        /// This is the ID source for MakeNode and CopyNode. It is serialized so IDs stay unique
        /// across editor sessions.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        int nextId = 0;

        /// <summary>
        /// These are the gaps LayoutRect leaves between windows: paddingX to the right, paddingY
        /// below. paddingX also serves as the Start window's height.
        /// </summary>
        const float paddingX = 40.0f;
        /// <summary>
        /// This is the vertical gap LayoutRect leaves below a window when placing vertically.
        /// </summary>
        const float paddingY = 20.0f;

        /// <summary>
        /// Read through HitNodeResources and GetHitNodeResource.
        /// </summary>
        [SerializeField] List<NodeResource> hitNodeResources = new List<NodeResource>();
        /// <summary>
        /// These expose each list as IEnumerable, so callers get a live view of the serialized list
        /// without List methods.
        /// </summary>
        public IEnumerable<NodeResource> NodeResources => nodeResources;
        public IEnumerable<NodeResource> HitNodeResources => hitNodeResources;
        public IEnumerable<NodeResource> MissNodeResources => missNodeResources;
        public IEnumerable<AudioClipResource> AudioClipResources => audioClipResources;
        public IEnumerable<SpriteResource> SpriteResources => spriteResources;
        public IEnumerable<GameObjectResource> ParticleSystemResources => particleSystemResources;
        public IEnumerable<GameObjectResource> SkeletonAnimationResources => skeletonAnimationResources;
        public IEnumerable<GameObjectResource> MeshResources => meshResources;

        /// <summary>
        /// Index lookups in this family return null for any index outside the list, including -1,
        /// which the Init methods store as the ResourceIndex default.
        /// </summary>
        public NodeResource GetNodeResource(int i)
        {
            // For a list of 3 entries, i = 2 returns the last entry, while i = 3 or i = -1 returns
            // null.
            if (0 > i || i >= this.nodeResources.Count)
            {
                return null;
            }
            return this.nodeResources[i];
        }

        public NodeResource GetHitNodeResource(int i)
        {
            // This is the same bounds check as GetNodeResource, applied to the hit list.
            if (0 > i || i >= this.hitNodeResources.Count)
            {
                return null;
            }
            return this.hitNodeResources[i];
        }

        public NodeResource GetMissNodeResource(int i)
        {
            if (0 > i || i >= this.missNodeResources.Count)
            {
                return null;
            }
            return this.missNodeResources[i];
        }

        public AudioClipResource GetAudioClipResource(int i)
        {
            // Audio clip entries follow the same null-outside-range rule.
            if (0 > i || i >= this.audioClipResources.Count)
            {
                return null;
            }
            return this.audioClipResources[i];
        }

        public SpriteResource GetSpriteResource(int i)
        {
            if (0 > i || i >= this.spriteResources.Count)
            {
                return null;
            }
            return this.spriteResources[i];
        }

        public GameObjectResource GetParticleSystemResource(int i)
        {
            if (0 > i || i >= this.particleSystemResources.Count)
            {
                return null;
            }
            return this.particleSystemResources[i];
        }

        public GameObjectResource GetSkeletonAnimationResource(int i)
        {
            if (0 > i || i >= this.skeletonAnimationResources.Count)
            {
                return null;
            }
            return this.skeletonAnimationResources[i];
        }

        public GameObjectResource GetMeshResource(int i)
        {
            if (0 > i || i >= this.meshResources.Count)
            {
                return null;
            }
            return this.meshResources[i];
        }

        /// <summary>
        /// The resource lists are serialized with the asset and exposed only read-only or by index.
        /// </summary>
        [SerializeField] List<NodeResource> nodeResources = new List<NodeResource>();
        [SerializeField] List<NodeResource> missNodeResources = new List<NodeResource>();

        [SerializeField] List<AudioClipResource> audioClipResources = new List<AudioClipResource>();
        [SerializeField] List<SpriteResource> spriteResources = new List<SpriteResource>();
        [SerializeField] List<GameObjectResource> particleSystemResources = new List<GameObjectResource>();
        [SerializeField] List<GameObjectResource> skeletonAnimationResources = new List<GameObjectResource>();
        [SerializeField] List<GameObjectResource> meshResources = new List<GameObjectResource>();

        /// <summary>
        /// Holds every step of the asset. It is hidden in the inspector because the steps are
        /// edited through the node methods below.
        /// </summary>
        [HideInInspector]
        public Tree tree = new Tree();
        
        /// <summary>
        /// Every new asset starts with a single Start root, placed at the origin with a 140-wide
        /// window. The constructor resets tree, so the field initializer's value is replaced.
        /// </summary>
        public ActionEffectData()
        {
            this.tree = new Tree();
            // For a fresh asset nextId is 0, so the Start root gets ID 0 and nextId becomes 1. Its
            // window is 140 wide and paddingX, 40, high.
            this.MakeNode(ValueType.Start, new Rect(0.0f, 0.0f, 140.0f, paddingX));
        }

        /// <summary>
        /// The node handle is passed straight to the tree, which returns that node's step.
        /// </summary>
        public Value GetValue(ISerializableTreeNode node)
        {
            return this.tree.GetValue(node);
        }

        /// <summary>
        /// Returns null when no step has the ID.
        /// </summary>
        public Value FindValue(int id)
        {
            // The ID search runs first, and the value is read only when a node was found.
            ISerializableTreeNode node = FindNode(id);
            if (node == null)
            {
                return null;
            }
            return tree.GetValue(node);
        }

        /// <summary>
        /// Returns the first root whose step has the given type, or null. Only roots are searched,
        /// not descendants.
        /// </summary>
        public ISerializableTreeNode FindRoot(ValueType type)
        {
            // Roots are checked in the order tree.Roots yields them, so with two roots of one type
            // the first yielded wins.
            foreach (ISerializableTreeNode node in tree.Roots)
            {
                if (this.tree.GetValue(node).Type == type)
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// This is a linear search over every node by step ID and returns the first match, or null.
        /// The ID is the stored step ID, not the tree index.
        /// </summary>
        public ISerializableTreeNode FindNode(int id)
        {
            foreach (ISerializableTreeNode node in tree)
            {
                // The match is on the value's ID, so if two nodes ever held the same ID, the one
                // the tree enumerates first is returned.
                if (tree.GetValue(node).ID == id)
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates a step with the next free ID and adds it to the tree as a new root. IDs come
        /// from nextId, which only ever increases, so an ID is never reused after a removal within
        /// this asset.
        /// </summary>
        public ISerializableTreeNode MakeNode(ValueType type, Rect rect)
        {
            // Post-increment: with nextId at 5 the new step gets ID 5 and nextId becomes 6.
            var value = new Value(nextId++, type);
            // The Value constructor leaves windowRect at Rect.zero, so the rect is set before the
            // step is added.
            value.windowRect = rect;
            return tree.Add(value);
        }

        /// <summary>
        /// Copies the step srcId from srcData, which may be this same asset, into this tree at
        /// rect. The copy gets a fresh ID, and returns null if srcData, the node or its value is
        /// missing. With copyChildren, each descendant is copied recursively and attached under its
        /// copied parent.
        /// </summary>
        public ISerializableTreeNode CopyNode(ActionEffectData srcData, int srcId, Rect rect, bool copyChildren)
        {
            // srcData may be another asset or this one; the source ID is resolved in srcData, not
            // here.
            if (srcData == null)
            {
                return null;
            }

            // srcId is looked up among srcData's step IDs, and the copy gets a new ID from this
            // asset's counter.
            ISerializableTreeNode srcNode = srcData.FindNode(srcId);
            if (srcNode == null)
            {
                return null;
            }

            Value srcValue = srcData.tree.GetValue(srcNode);
            if (srcValue == null)
            {
                return null;
            }

            // nextId is advanced before the children are copied, so the root copy always has a
            // lower ID than its copied descendants.
            Value copyValue = srcValue.Copy(nextId++);
            // Copy skips windowRect, so the target rect is assigned here.
            copyValue.windowRect = rect;
            ISerializableTreeNode copyNode = tree.Add(copyValue);

            // Every child copy is shifted by the same amount the root moved, so the copied subtree
            // keeps its layout. For example, a source at (100,50) pasted at (300,80) gives a delta
            // of (200,30), and a child at (120,150) lands at (320,180).
            Vector2 delta = rect.position - srcValue.windowRect.position;

            if (copyChildren)
            {
                // Children yields tree indices in srcData, not step IDs, so they go to
                // srcData.tree.GetValue, and the step ID for the recursive call is read from the
                // child's value.
                foreach (int childId in srcNode.Children)
                {
                    Value childValue = srcData.tree.GetValue(childId);
                    Rect childRect = new Rect(childValue.windowRect.position + delta, childValue.windowRect.size);

                    // The recursive copy is given the shifted rect, and its own delta is computed
                    // against the child's original position, so deeper levels keep the same
                    // offset. A null result here would fail on childNode.Index.
                    ISerializableTreeNode childNode = CopyNode(srcData, childValue.ID, childRect, copyChildren);
                    // Both indices belong to this asset's tree, so the new child copy is linked
                    // under the new parent copy.
                    tree.Attach(copyNode.Index, childNode.Index);
                }
            }

            return copyNode;
        }

        /// <summary>
        /// Removes a single step. If the step has a parent, its children are first reattached to
        /// that parent so the chain below is kept. A root step's children are left for tree.Remove
        /// to deal with.
        /// </summary>
        public void RemoveNode(int id)
        {
            // An unknown ID returns without changing the tree.
            var node = FindNode(id);
            if (node == null)
            {
                return;
            }

            if (node.HasParent)
            {
                // The parent index is read once up front because the loop below only moves
                // children and never changes this node's parent.
                int parentIndex = node.Parent;
                // Each Attach takes the first child away from this node, so the loop ends once
                // HasChild is false. If Attach refused to move a child, this loop would never end.
                while (node.HasChild)
                {
                    int childIndex = node.Children.First();
                    tree.Attach(parentIndex, childIndex);
                }
            }
            // The removal happens after the children have moved, so for a step with a parent
            // nothing is left under it when it goes.
            tree.Remove(node.Index);
        }

        /// <summary>
        /// Removes the step together with everything below it. An unknown ID does nothing.
        /// </summary>
        public void RemoveTree(int id)
        {
            // Unlike RemoveNode, no children are reattached; the whole branch goes to
            // tree.RemoveTree.
            var node = FindNode(id);
            if (node == null)
            {
                return;
            }
            tree.RemoveTree(node.Index);
        }

        /// <summary>
        /// Links childId under parentId. Simultaneously is written only when tree.Attach reports
        /// success, so a rejected link leaves the child's flag unchanged. An unknown ID does
        /// nothing.
        /// </summary>
        public void Attach(int parentId, int childId, bool simultaneously)
        {
            // Both IDs are resolved before anything changes, so a missing child leaves the tree
            // untouched.
            ISerializableTreeNode parent = FindNode(parentId);
            if (parent == null)
            {
                return;
            }

            ISerializableTreeNode child = FindNode(childId);
            if (child == null)
            {
                return;
            }

            // tree.Attach reports whether the link was made, and only then is the child's flag
            // updated.
            if (tree.Attach(parent.Index, child.Index))
            {
                GetValue(child).Simultaneously = simultaneously;
            }
        }

        /// <summary>
        /// Unlinks the step from its parent through tree.Detach; an unknown ID does nothing. The
        /// step's Simultaneously flag is left as it was.
        /// </summary>
        public void Detach(int id)
        {
            ISerializableTreeNode node = FindNode(id);
            if (node == null)
            {
                return;
            }

            tree.Detach(node.Index);
        }

        /// <summary>
        /// Checks only for a direct parent and child link, not for any ancestor. It returns false
        /// if either ID is unknown.
        /// </summary>
        public bool IsAttached(int parentId, int childId)
        {
            // Each ID lookup is a linear search, so a check costs two passes over the tree.
            ISerializableTreeNode parent = FindNode(parentId);
            if (parent == null)
            {
                return false;
            }

            ISerializableTreeNode child = FindNode(childId);
            if (child == null)
            {
                return false;
            }

            // Children holds tree indices, not step IDs, so it is compared with child.Index.
            return parent.Children.Any(i => i == child.Index);
        }

        /// <summary>
        /// Shifts the window position of the node and every node that tree.Tree yields for its
        /// index by delta.
        /// </summary>
        void MoveTree(ISerializableTreeNode node, Vector2 delta)
        {
            foreach (var n in this.tree.Tree(node.Index))
            {
                Value v = GetValue(n);
                // windowRect is a field of a class instance, so this compound assignment on its
                // position changes the stored rect in place.
                v.windowRect.position += delta;
            }
        }

        /// <summary>
        /// Counts linearly over all values; for example, CountValue(ValueType.Start) returns 1 for
        /// a fresh asset, whose only step is the Start root.
        /// </summary>
        public int CountValue(ValueType type)
        {
            return tree.Values.Where(x => x.Type == type).Count();
        }

        /// <summary>
        /// Moves request right (when horizontal) or down until it overlaps no existing window,
        /// restarting the scan after each move. For example, with horizontal set, a request
        /// overlapping a window whose xMax is 200 moves to x = 240. The loop ends only when a free
        /// spot is found; a request already free is returned unchanged.
        /// </summary>
        Rect LayoutRect(Rect request, bool horizontal)
        {
            // The loop starts as true so the scan runs at least once.
            bool overlapped = true;
            while (overlapped)
            {
                overlapped = false;
                foreach (var value in tree.Values)
                {
                    if (value.windowRect.Overlaps(request))
                    {
                        if (horizontal)
                        {
                            // Only x changes on a horizontal push, so y stays as requested.
                            request.position = new Vector2(value.windowRect.xMax + paddingX, request.position.y);
                        }
                        else
                        {
                            // Vertical push: a request overlapping a window whose yMax is 120
                            // moves to y = 140, and x stays as requested.
                            request.position = new Vector2(request.position.x, value.windowRect.yMax + paddingY);
                        }
                        overlapped = true;
                        // The scan restarts after each move because the new position may overlap a
                        // window that was already checked.
                        break;
                    }
                }
            }
            return request;
        }

        public IEnumerable<Value> FindValues(ValueType valueType)
        {
            // Where is evaluated lazily, so the result reflects the tree when it is enumerated,
            // not when this method was called.
            return tree.Values.Where((v) => v.Type == valueType);
        }
    }
}
