/*
 * Builds and runs a gacha draw animation on a Unity PlayableDirector timeline. OnEditTimeline must
 * run first: it draws the rank-up state, creates one stream object per cut, instantiates the scene
 * prefabs under a new main root, and walks every output binding of the director's asset. That walk
 * rebinds, mutes or hooks tracks and collects per-frame callbacks. ActivateCoroutine then plays
 * the director, holds it at 0.2 seconds until IsTouched is set, and feeds the current time to the
 * collected callbacks each frame. At 31 seconds it stops, hides the root and invokes OnCompleted.
 * OnClear destroys what OnEditTimeline created and drops the references.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;

namespace Gemini.Gacha.Animation
{
    public class EditGachaTimeline
    {
        private bool isClickedSkip;

        /// <summary>
        /// 演出ルート
        /// </summary>
        private GameObject mainRoot;
        
        /// <summary>
        /// ガチャ演出ルート（200m奥）
        /// </summary>
        private GameObject c02GachaRoot;

        /// <summary>
        /// 演出Tama（200m奥）
        /// </summary>
        private GameObject c04TamaRoot;

        /// <summary>
        /// C05カットインルート
        /// </summary>
        private GameObject c05CutinRoot;

        /// <summary>
        /// C05ランクアップ用のPillerRoot
        /// </summary>
        private GameObject c05PillerRoot;

        /// <summary>
        /// C05ランクアップ用のTamaRoot
        /// </summary>
        private GameObject c05TamaRoot;

        /// <summary>
        /// C06アニメーション時の演出Tama
        /// </summary>
        private GameObject c06TamaRoot;

        /// <summary>
        /// C07演出
        /// </summary>
        private GameObject c07LightRoot;

        /// <summary>
        /// C08演出
        /// </summary>
        private GameObject c08ParticleRoot;

        /// <summary>
        /// C09演出
        /// </summary>
        private GameObject c09MainRoot;

        /// <summary>
        /// 背景CutInRoot
        /// </summary>
        private GameObject c09CutinBgRoot;

        /// <summary>
        ///   ガチャ結果アレイ 
        /// </summary>
        private GameObject resultArray;

        /// <summary>
        /// ガチャ演出設定クラス
        /// </summary>
        public GachaAnimationSetting GachaAnimationSetting { get; set; }

        /// <summary>
        /// 実行用Canvas
        /// </summary>
        public Canvas ScreenCanvas { get; set; }

        /// <summary>
        /// むきだし時のCamera
        /// </summary>
        public Camera UICamera { get; set; }
        
        /// <summary>
        /// タイムラインアニメーション生成
        /// </summary>
        public PlayableDirector GachaAnimationDirector { get; set; }

        /// <summary>
        /// ガチャの引き情報
        /// </summary>
        public GachaPaymentEntity GachaPayment { get; set; }

        /// <summary>
        /// ガチャ画像の情報リスト
        /// </summary>
        public List<GachaIconListInfo.GachaIcon> GachaIconList { get; set; }

        /// <summary>
        /// タイムライン用のCanvas
        /// </summary>
        public Canvas GachaAnimationCanvas { get; set; }

        /// <summary>
        /// ガチャ演出が流れているかどうか
        /// </summary>
        public bool IsPlaying { get; set; }

        /// <summary>
        /// ガチャ演出がタッチされたかどうか
        /// </summary>
        public bool IsTouched { get; set; }

        /// <summary>
        /// 演出終了時に呼び出されるアクション
        ///
        /// 結果画面をアクティブ状態にさせる
        /// </summary>
        public Action OnCompleted { get; set; }

        /// <summary>
        /// スキップしたときに一気にスキップする
        /// </summary>
        public Action OnSkipClick { get; set; }

        /// <summary>
        /// Assigned in OnEditTimeline. It skips the C09 open animation and jumps the director to
        /// 32.3 seconds, past the 31-second point where ActivateCoroutine stops it.
        /// </summary>
        public Action OnSkipOpenedAnimation { get; set; }

        /// <summary>
        /// アニメーションの再生が始まったら、実行するアクション
        /// </summary>
        public Action OnChangeGachaAnimationMode { get; set; }

        /// <summary>
        /// スキップボタンを消すアクション
        /// </summary>
        public Action OnHideSkipButton { get; set; }

        /// <summary>
        /// Receives the third camera at the moment the canvases hand over from the camera_02 object
        /// to it.
        /// </summary>
        public System.Action<Camera> SendGachaCamera { get; set; }

        /// <summary>
        /// タイムライン再生中に時間が経過したときに呼び出される共通アクション
        /// </summary>
        private Action<double> OnActCallBack { get; set; }

        /// <summary>
        /// 毎フレーム、実行するアクション
        ///
        /// このActionを利用して、各タイムラインクラスにてタイムラインが始まったタイミングで
        /// オブジェクトを表示させて、終わるときに消す
        /// </summary>
        private Action<float> OnActivateAction { get; set; }

        /// <summary>
        /// タイムラインごとのアクティベイトアクションを登録
        /// </summary>
        /// <param name="act"></param>
        private void SetActivateAction(Action<float> act)
        {
            // Streams return null for tracks they do not handle, so null results are dropped here.
            if (act == null) return;
            // The first action is assigned and later ones are chained, so every registered stream
            // action runs each frame in registration order.
            if (OnActivateAction == null)
            {
                OnActivateAction = act;
            }
            else
            {
                OnActivateAction += act;
            }
        }

        /// <summary>
        /// Must come after OnEditTimeline has built the roots; GachaIconList must be non-null
        /// because it is cleared unconditionally.
        /// </summary>
        public void OnClear()
        {
            if (mainRoot != null)
            {
                // Children are destroyed before the root itself; this also removes the camera
                // objects that OnEditTrack instantiated under mainRoot.
                foreach (var child in mainRoot.transform)
                   UnityEngine.Object.Destroy(((Transform)child).gameObject);
                UnityEngine.Object.Destroy(mainRoot);
            }

            if (urOpenRoot != null)
            {
                // urOpenRoot is created without a parent, so it has to be destroyed separately
                // from mainRoot.
                UnityEngine.Object.Destroy(urOpenRoot);
            }

            GachaIconList.Clear();
            mainRoot = null;
            c02GachaRoot = null;
            c04TamaRoot = null;
            c05CutinRoot = null;
            c05TamaRoot = null;
            c05PillerRoot = null;
            c06TamaRoot = null;
            c07LightRoot = null;
            c08ParticleRoot = null;
            c09MainRoot = null;
            c09CutinBgRoot = null;
            resultArray = null;

            _gachaC02Stream = null;
            _gachaC03Stream = null;
            _gachaC04Stream = null;
            _gachaC05Stream = null;
            _gachaC05PillerStream = null;
            _gachaC05RankupStream = null;
            _gachaC06Stream = null;
            _gachaC07Stream = null;
            _gachaC08Stream = null;
            _gachaC09Stream = null;
            _gachaC09BgStream = null;
            _camera03Obj = null;
            OnActivateAction = null;
            // Runs after every reference has been dropped, so the prefab instances and streams no
            // longer keep their assets alive when unused assets are unloaded.
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// One stream object per timeline cut. Each edits the control tracks whose stream name it
        /// recognizes and may return a per-frame action.
        /// </summary>
        private GachaC02Stream _gachaC02Stream;
        private GachaC03Stream _gachaC03Stream;
        private GachaC04Stream _gachaC04Stream;
        private GachaC05Stream _gachaC05Stream;
        private GachaC05PillerStream _gachaC05PillerStream;
        private GachaC05RankupStream _gachaC05RankupStream;
        private GachaC06Stream _gachaC06Stream;
        private GachaC07Stream _gachaC07Stream;
        private GachaC08Stream _gachaC08Stream;
        private GachaC09Stream _gachaC09Stream;
        private GachaC09BgStream _gachaC09BgStream;
        /// <summary>
        /// Holds the draw result; its GachaAnimationState is shared by every stream.
        /// </summary>
        private GachaRankupProbability _gachaRankupProbability;
        private GameObject _camera03Obj;
        private GameObject urOpenRoot;
        private ParticleSystem c09CutinStand01;

        /// <summary>
        /// Uses the given parent if there is one; otherwise the new instance goes under mainRoot,
        /// so mainRoot has to exist before the scene prefabs are instantiated.
        /// </summary>
        private GameObject GetInstantiateObj(GameObject prefab,Transform parent=null)
        {
           return parent!=null? UnityEngine.Object.Instantiate(prefab, parent):UnityEngine.Object.Instantiate(prefab, mainRoot?.transform);
        }

        /// <summary>
        /// タイムライン作成
        /// </summary>
        public void OnEditTimeline()
        {
            // The guaranteed rarity is passed as null when GachaPayment is null.
            _gachaRankupProbability = new GachaSwitchAnimation(GachaIconList, GachaPayment?.GuaranteedRarity)
                .GachaRankupProbability;

            // Draw has to run before the state is read, because every stream constructor below
            // receives that state.
            _gachaRankupProbability.Draw();
            var gachaAnimationState = _gachaRankupProbability.GachaAnimationState;

            _gachaC02Stream = new GachaC02Stream(GachaAnimationDirector, gachaAnimationState, GachaAnimationSetting);
            _gachaC03Stream = new GachaC03Stream(GachaAnimationDirector, gachaAnimationState, GachaAnimationSetting);
            _gachaC04Stream = new GachaC04Stream(GachaAnimationDirector, gachaAnimationState, GachaAnimationSetting);
            _gachaC05Stream = new GachaC05Stream(GachaAnimationDirector, gachaAnimationState, GachaAnimationSetting);
            _gachaC05PillerStream = new GachaC05PillerStream(GachaAnimationDirector, gachaAnimationState, GachaAnimationSetting);
            _gachaC05RankupStream = new GachaC05RankupStream(GachaAnimationDirector, gachaAnimationState, GachaAnimationSetting);
            _gachaC06Stream = new GachaC06Stream(GachaAnimationDirector, gachaAnimationState, GachaAnimationSetting);
            _gachaC07Stream = new GachaC07Stream(GachaAnimationDirector, gachaAnimationState, GachaAnimationSetting);
            _gachaC08Stream = new GachaC08Stream(GachaAnimationDirector, gachaAnimationState, GachaAnimationSetting);
            _gachaC09Stream = new GachaC09Stream(GachaAnimationDirector, gachaAnimationState, GachaAnimationSetting);
            _gachaC09BgStream = new GachaC09BgStream(GachaAnimationDirector, gachaAnimationState, GachaAnimationSetting);
            // Only streams implementing IClickedInvoke are kept, in list order. The query is
            // deferred, so it is re-evaluated over this fixed list each time OnSkipClick
            // enumerates it.
            IClickedList = new List<GachaStreamBase>()
            {
                _gachaC02Stream,
                _gachaC03Stream,
                _gachaC05Stream,
                _gachaC05PillerStream,
                _gachaC05RankupStream,
                _gachaC04Stream,
                _gachaC06Stream,
                _gachaC09Stream,
                _gachaC07Stream,
                _gachaC08Stream,
                _gachaC09BgStream
            }.Where(l => l is IClickedInvoke).Select(l => l as IClickedInvoke);

            // Jumps the director to 23.2 seconds, then lets each skippable stream skip its own
            // work (for C02, its sound stream).
            OnSkipClick = () =>
            {
                // タイムラインをルートへ
                GachaAnimationDirector.time = 23.2;

                foreach (var clickedInvoke in IClickedList)
                {
                    clickedInvoke?.Skip();
                }
            };
            OnSkipOpenedAnimation = () =>
            {
                _gachaC09Stream?.SkipOpenAnimation();
                GachaAnimationDirector.time = 32.3;
            };

            // The setting table is prepared before any of its prefabs are instantiated.
            GachaAnimationSetting.SetTable();

            // 演出用のMainRootを生成
            mainRoot = new GameObject("GachaTimelineMainRoot");
            mainRoot.transform.position = Vector3.zero;
            mainRoot.transform.rotation = Quaternion.identity;
            mainRoot.transform.localScale = Vector3.one;

            urOpenRoot = new GameObject("ParticleSystemMainRoot");
            urOpenRoot.transform.position = Vector3.zero;
            urOpenRoot.transform.rotation = Quaternion.identity;

            // タイムラインで使うオブジェクトを生成
            c02GachaRoot = GetInstantiateObj( GachaAnimationSetting.GachaC02PosRoot);
            c04TamaRoot = GetInstantiateObj(GachaAnimationSetting.GachaC04Tama1PosRoot);
            
            c05CutinRoot = GetInstantiateObj(GachaAnimationSetting.GachaC05CutinPosRoot);
            c05PillerRoot = GetInstantiateObj(GachaAnimationSetting.GachaC05RankupPillerPosRoot);
            c05TamaRoot = GetInstantiateObj( GachaAnimationSetting.GachaC05RankupTamaPosRoot);

            c06TamaRoot = GetInstantiateObj(GachaAnimationSetting.GachaC06Tama);
            c07LightRoot = GetInstantiateObj(GachaAnimationSetting.GachaC07Root);
            c08ParticleRoot = GetInstantiateObj(GachaAnimationSetting.GachaC08Root);

            c09MainRoot = GetInstantiateObj(GachaAnimationSetting.GachaC09Root);
            c09CutinBgRoot = GetInstantiateObj(GachaAnimationSetting.GachaC09CutinBgRoot);

            // The result-array prefab is chosen by icon count minus one; for example, 10 icons
            // selects variation 9.
            resultArray = GetInstantiateObj(GachaAnimationSetting.GetGachaResultArrayVariation(GachaIconList.Count - 1));
            _camera03Obj = GetInstantiateObj(GachaAnimationSetting.GachaCamera3);

            // These offsets are local to mainRoot and override the prefab positions for the C04
            // ball and the C08 particles.
            c04TamaRoot.transform.localPosition = new Vector3(0, 1.5f, 0);
            c08ParticleRoot.transform.localPosition = new Vector3(0, 31.12f, 0);

            // Reset to an empty lambda so that the += in OnEditTrack starts from a fresh delegate,
            // discarding callbacks from any earlier edit.
            OnActCallBack = null;
            OnActCallBack = _ => { };

            // Each output binding of the timeline asset is edited once, with the icon count passed
            // along.
            foreach (var playableBinding in GachaAnimationDirector.playableAsset.outputs)
            {
                OnEditTrack(playableBinding, GachaIconList.Count);
            }
        }
    
        /// <summary>
        /// Must follow OnEditTimeline, which creates mainRoot and the callbacks this loop drives.
        /// </summary>
        public IEnumerator ActivateCoroutine()
        {
            OnChangeGachaAnimationMode?.Invoke();
            GachaAnimationDirector.Play();
            IsPlaying = true;

            // For the first 0.2 seconds of unscaled UI time, the director time is clamped to at
            // most 0.2; for example, 0.25 becomes 0.2.
            float touchLimit = 0.2f;
            float time = 0f;
            while (time <= touchLimit)
            {
                time += TimeNode.UI.UnscaledDelta;
                GachaAnimationDirector.time=GachaAnimationDirector.time >= touchLimit ? touchLimit : GachaAnimationDirector.time;
                yield return null;
            }
        
            // The loop ends either when the playable graph becomes invalid or when the 31-second
            // stop is reached.
            while (GachaAnimationDirector.playableGraph.IsValid())
            {
                if(!mainRoot.activeSelf) mainRoot.SetActive(true);
                // タッチしていない場合
                if (IsTouched == false)
                {
                    // Until the user touches the screen, the timeline is pinned at 0.2 seconds, so
                    // the animation waits at that frame.
                    GachaAnimationDirector.time = touchLimit;
                }
            
                var currentTime = (float)GachaAnimationDirector.time;
                // Stream activate actions receive the time as a float, while OnActCallBack below
                // receives the double.
                OnActivateAction?.Invoke(currentTime);


                //ガチャ再演出終了
                if (GachaAnimationDirector.time >= 31d)
                {
                    GachaAnimationDirector.Stop();
                    break;
                }

                OnActCallBack?.Invoke(GachaAnimationDirector.time);

                yield return null;
            }
            // The root is hidden before OnCompleted, so the completion handler sees the animation
            // as already finished.
            mainRoot.SetActive(false);
            IsPlaying = false;

            OnCompleted?.Invoke();
        }

        /// <summary>
        /// コントロールトラック
        /// </summary>
        /// <param name="track"></param>
        private void OnEditTrack(PlayableBinding track, int countMax = 11)
        {
            if (track.sourceObject is ControlTrack)
            {
                var controlTrack = track.sourceObject as ControlTrack;

                // Each stream is given its instantiated root through a fluent setter before it
                // edits the track.
                var c02Action = _gachaC02Stream.C02GachaRoot(c02GachaRoot).EditControlTrack(track);
                SetActivateAction(c02Action);
                
                var c03Action = _gachaC03Stream.EditControlTrack(track);
                SetActivateAction(c03Action);

                var c04Action = _gachaC04Stream.SetC04TamaRoot(c04TamaRoot).EditControlTrack(track);
                SetActivateAction(c04Action);

                var c05Action = _gachaC05Stream.SetC05CutinRoot(c05CutinRoot).EditControlTrack(track);
                SetActivateAction(c05Action);

                var c05PillerAction = _gachaC05PillerStream.SetC05PillerRoot(c05PillerRoot).EditControlTrack(track);
                SetActivateAction(c05PillerAction);

                var c05RankupAction = _gachaC05RankupStream.SetC05TamaRoot(c05TamaRoot).EditControlTrack(track);
                SetActivateAction(c05RankupAction);

                var c06Action = _gachaC06Stream.SetC06TamaRoot(c06TamaRoot)
                    .SetGachaIconList(GachaAnimationSetting, GachaIconList).EditControlTrack(track);
                SetActivateAction(c06Action);

                var c07Action = _gachaC07Stream.SetC07LightRoot(c07LightRoot).EditControlTrack(track);
                SetActivateAction(c07Action);

                var c08Action = _gachaC08Stream.SetC08ParticleRoot(c08ParticleRoot).EditControlTrack(track);
                SetActivateAction(c08Action);

                var c09Action = _gachaC09Stream.SetC09Root(resultArray, _camera03Obj)
                    .SetGachaIconList(GachaAnimationSetting, GachaIconList).EditControlTrack(track);
                SetActivateAction(c09Action);

                var c09BgAction = _gachaC09BgStream.SetC09BgParam(c09MainRoot, c09CutinBgRoot, this.OnHideSkipButton).EditControlTrack(track);
                SetActivateAction(c09BgAction);
                
                var camAnimClipName = "cam_01";
                var camAnimClipName2 = "cam_03";

                // For every control track, the animation canvas is forced to camera-space
                // rendering and its camera is cleared, so that the first camera callback can claim
                // it.
                if (GachaAnimationCanvas.renderMode != RenderMode.ScreenSpaceCamera)
                {
                    GachaAnimationCanvas.renderMode = RenderMode.ScreenSpaceCamera;
                }

                if (GachaAnimationCanvas.worldCamera != null)
                {
                    GachaAnimationCanvas.worldCamera = null;
                }

                if (track.streamName == camAnimClipName)
                {
                    // Camera 1 starts inactive. The control clip named cam_01 is bound to it, and
                    // OnActivateClipTime then shows it only inside that clip's window.
                    var camera01Obj = GetInstantiateObj(GachaAnimationSetting.GachaCamera1);
                    camera01Obj.transform.localPosition = new Vector3(0, 0.66f, -4.52f);
                    var cam01 = camera01Obj.GetComponent<Camera>();
                    camera01Obj.SetActive(false);
                    var camera01Timeline = SetControlTrackReferenceValue(controlTrack, camAnimClipName,
                        camera01Obj);

                    OnActCallBack += time =>
                    {
                        // The camera is taken only while the canvas has none and camera 1 is
                        // active; both canvases then render through it.
                        if (GachaAnimationCanvas.worldCamera == null && camera01Obj.gameObject.activeSelf)
                        {
                            GachaAnimationCanvas.worldCamera = cam01;
                            ScreenCanvas.worldCamera = cam01;
                        }

                        OnActivateClipTime(time, camera01Timeline, camera01Obj);
                    };
                }
                else if (track.streamName == camAnimClipName2)
                {
                    // Camera 3 is the instance created in OnEditTimeline, placed behind the origin
                    // and turned 180 degrees to face back toward it.
                    var bg = _camera03Obj.transform;
                    bg.localPosition = new Vector3(0, 0.05f, -8.94f);
                    bg.localRotation = Quaternion.Euler(0, 180, 0);
                    var cam03 = _camera03Obj.GetComponent<Camera>();
                    _camera03Obj.SetActive(false);

                    // The clip looked up here is named camera_03, not the track's stream name
                    // cam_03.
                    var camera03Timeline = SetControlTrackReferenceValue(controlTrack, "camera_03",
                        _camera03Obj);
                    OnActCallBack += time =>
                    {
                        // Camera 3 takes over only from a camera whose name contains camera_02;
                        // Contains lets suffixed instance names match.
                        if (GachaAnimationCanvas.worldCamera != null &&
                            GachaAnimationCanvas.worldCamera.gameObject.name.Contains("camera_02") &&
                            _camera03Obj.gameObject.activeSelf)
                        {
                            GachaAnimationCanvas.worldCamera = cam03;
                            ScreenCanvas.worldCamera = cam03;
                            SendGachaCamera?.Invoke(cam03);
                        }

                        OnActivateClipTime(time, camera03Timeline, _camera03Obj);
                    };
                }
                else if (track.streamName == "c05_cutin_pos")
                {
                    // Mutes the c05_cutin_pos track when the first clip with one of the four c11
                    // cut-in names is a control clip.
                    if(controlTrack.GetClips().FirstOrDefault(c=>c.displayName=="gacha_c11_cutin_black"||c.displayName=="gacha_c11_cutin_ef"|| c.displayName == "gacha_c11_cutin_chara" || c.displayName == "gacha_c11_cutin_bg").asset is ControlPlayableAsset)
                        controlTrack.muted = true;
                }
            }
            else if (track.sourceObject is AnimationTrack)
            {
                var animationTrack = track.sourceObject as  AnimationTrack;
                // Animation tracks are identified by clip name because several share the default
                // name Animation Track. The animator is searched among children including inactive
                // ones and may be null when no match exists.
                if (track.streamName == "Animation Track" && GetTimelineClip(animationTrack, "gacha_c04_tama_pos") != null)
                {
                    var animator = c04TamaRoot.GetComponentsInChildren<Animator>(true)?.FirstOrDefault(t => t.gameObject.name == "c04_tama_1_pos");
                    GachaAnimationDirector.SetGenericBinding(track.sourceObject, animator);
                }

                if (track.streamName == "Animation Track" && GetTimelineClip(animationTrack, "gacha_c06_tama (1)") != null)
                {
                    // Find returns null if the circle child is missing, and then the binding is
                    // made with a null animator.
                    var animator = c06TamaRoot.transform.Find("gacha_c06_tama_circle")?.GetComponent<Animator>();
                    GachaAnimationDirector.SetGenericBinding(track.sourceObject, animator);
                }

                if (track.streamName == "Animation Track1")
                {
                    // Camera 2 is instantiated only when the gacha_camere_02 clip exists on this
                    // track, and it is bound as the track's animator.
                    var cam02Timeline = GetTimelineClip(animationTrack, "gacha_camere_02");
                    if (cam02Timeline != null)
                    {
                        var animator = GetInstantiateObj(GachaAnimationSetting.GachaCamera2).GetComponent<Animator>();
                        animator.transform.localPosition = new Vector3(0, 5.64f, 0.34f);
                        animator.transform.localRotation = Quaternion.Euler(4.5f, 0, 0);
                        GachaAnimationDirector.SetGenericBinding(track.sourceObject, animator);
                        var cam02Obj = animator.gameObject;
                        var cam02 = animator.GetComponent<Camera>();
                        cam02Obj.SetActive(false);

                        OnActCallBack += time =>
                        {
                            // Camera 2 takes over only from a camera whose name contains
                            // camera_01, while camera 2 itself is active.
                            if (GachaAnimationCanvas.worldCamera != null &&
                                GachaAnimationCanvas.worldCamera.gameObject.name.Contains("camera_01") &&
                                cam02Obj.gameObject.activeSelf)
                            {
                                GachaAnimationCanvas.worldCamera = cam02;
                                ScreenCanvas.worldCamera = cam02;
                            }

                            OnActivateClipTime(time, cam02Timeline, cam02Obj);
                        };
                    }
                }
            }
            else if (track.sourceObject is ActivationTrack)
            {
                var activationTrack = track.sourceObject as ActivationTrack;

                // The camera_cutin activation track is silenced entirely.
                if (track.streamName == "Activation Track" &&
                    GetTimelineClip(activationTrack, "camera_cutin") != null)
                {
                    activationTrack.muted = true;
                }

                if (track.streamName == "Activation Track" &&
                    GetTimelineClip(activationTrack, "camera_c09_cutin") != null)
                {
                    // The C09 cut-in camera is placed in world space rather than locally, then
                    // bound as the object the activation track toggles.
                    var c09CutinCamera = GetInstantiateObj(GachaAnimationSetting.GachaC09CutinCamera);
                    var bg = c09CutinCamera.transform;
                    bg.position = new Vector3(0, 30.05f, -8.94f);
                    bg.rotation = Quaternion.Euler(0, 180, 0);
                    GachaAnimationDirector.SetGenericBinding(track.sourceObject , c09CutinCamera);
                }

                if (track.streamName == "Activation Track (1)")
                {
                    // Mutes this track when its first clip named camera_c11_cutin has a playable
                    // asset.
                    if (activationTrack.GetClips().FirstOrDefault(c => c.displayName=="camera_c11_cutin").asset is PlayableAsset)
                        activationTrack.muted = true;
                }
            }
        }

        /// <summary>
        /// 昇格用の玉の座標　
        /// </summary>
        /// <returns></returns>
        private Vector3 GetC05RankupTamaPos()
        {
            return new Vector3(0, 0f, 0);
        }

        /// <summary>
        /// Adds a per-frame callback that toggles activateObj against the clip's start and end.
        /// </summary>
        private void AddActCallBack(TimelineClip clip,GameObject activateObj)
        {
            OnActCallBack += time =>
            {
                OnActivateClipTime(time, clip, activateObj);
            };
        }

        /// <summary>
        /// Starts empty and is replaced by the filtered stream list in OnEditTimeline.
        /// </summary>
        private IEnumerable<IClickedInvoke> IClickedList = new List<IClickedInvoke>();

        /// <summary>
        /// TimelineManagerから指定秒数になったときに描画させるモデルのアクティブ／非アクティブの切り替え
        /// </summary>
        /// <param name="timelineTime"></param>
        /// <param name="clip"></param>
        /// <param name="activateObj"></param>
        private bool OnActivateClipTime(double timelineTime, TimelineClip clip, GameObject activateObj)
        {
            // After the director stops, its graph is invalid, so no objects are toggled.
            if (!GachaAnimationDirector.playableGraph.IsValid())
            {
                return false;
            }

            var active = false;
            if (clip.start <= timelineTime && timelineTime <= clip.end)
            {
                if (!activateObj.activeSelf)
                {
                    activateObj.SetActive(true);
                    active = true;
                }
            }

            if (clip.end <= timelineTime)
            {
                if (activateObj.activeSelf)
                {
                    activateObj.SetActive(false);
                    active = false;
                }
            }

            return active;
        }

        /// <summary>
        /// Control Trackの指定のオブジェクトにReferenceValueを登録する
        /// </summary>
        /// <param name="controlTrack"></param>
        /// <param name="clipDisplayName"></param>
        /// <param name="sourceObj"></param>
        /// <returns></returns>
        private TimelineClip SetControlTrackReferenceValue(ControlTrack controlTrack, string clipDisplayName,
            UnityEngine.Object sourceObj = null)
        {
            if (controlTrack == null)
            {
                return null;
            }

            var c05MainRootClip = GetTimelineClip(controlTrack, clipDisplayName);

            if (c05MainRootClip == null || c05MainRootClip.asset == null)
            {
                return null;
            }

            var c05MainRoot = (c05MainRootClip.asset as ControlPlayableAsset).sourceGameObject.exposedName;
            GachaAnimationDirector.SetReferenceValue(c05MainRoot,
                sourceObj == null ? this.mainRoot : sourceObj);

            return c05MainRootClip;
        }

        /// <summary>
        /// TimelineAssetから、名前指定で　TimelineClipを取得
        /// </summary>
        /// <param name="trackAsset"></param>
        /// <param name="clipDisplayName"></param>
        /// <returns></returns>
        private TimelineClip GetTimelineClip(TrackAsset trackAsset, string clipDisplayName)
        {
            // Returns the first clip whose display name matches, treating a null name as an empty
            // string; returns null when no clip matches.
            return trackAsset.GetClips().FirstOrDefault(c => c.displayName == (clipDisplayName ?? ""));
        }
    }
}
