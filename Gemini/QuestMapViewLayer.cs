/*
 * Runs the quest map screen. A zoom slider sets the main camera's orthographic size, dragging pans
 * the camera, and area-zone icons are highlighted and selected through 2D raycasts from the
 * pointer. It also plays the unlock animation for a new zone. The pointer-down, move, up and
 * two-finger handlers share the captured areaZone and renderer locals plus the _inQuestMap and
 * _iconMoving flags. A press records the icon, a move tints it, and a release selects it only if
 * the pointer is still over that icon. Every zoom and pan ends in UpdateCameraPosition, which
 * clamps the camera using the background aspect stored by ResetCamera.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Quest;
using Gemini.Resource.Sound;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Area;
using GeServerAgent.Model.Service;
using Spine;
using Spine.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Unity = UniRx.Unit;

namespace Gemini
{
    public class QuestMapViewLayer : PageViewLayerBase<QuestModel>
    {
        [SerializeField] Text areaName;
        [SerializeField] QuestPagePreloader loader;
        [SerializeField] GameObject ScaleObject;
        [SerializeField] Slider cameraZoomSlider;
        [SerializeField] Button cameraZoomInButton;
        [SerializeField] Button cameraZoomOutButton;
        [SerializeField] Graphic touchArea;

        [SerializeField] Button normalButton;
        [SerializeField] Button hardButton;

        /// <summary>
        /// Slider value 0 maps to size 2.0, the closest zoom, and value 1 maps to 3.5, the widest
        /// view. The maximum also sets the pan limits in UpdateCameraPosition.
        /// </summary>
        float MinOrthographicSize = 2.0f;
        float MaxOrthographicSize = 3.5f;

        public override SceneFlag MySceneFlag { get { return SceneFlag.Quest; } }
        public override ViewLayerFlagName MyLayerFlagName { get { return ViewLayerFlagName.QuestMap; } }
        protected override UiSceneType? MySceneType { get { return UiSceneType.Quest; } }

        protected override DestinationPageType MyPageType { get { return DestinationPageType.World; } }

        protected override void ViewLayerBind(SceneModel model)
        {
            // Zoom-in lowers the slider because a smaller value gives a smaller orthographic size.
            // Each click moves the slider by 0.1.
            cameraZoomInButton.OnClick(delegate { cameraZoomSlider.value -= 0.1f; });
            cameraZoomOutButton.OnClick(delegate { cameraZoomSlider.value += 0.1f; });

            // The pinch delta is applied only while the map layer is active and no icon animation
            // is running.
            TwoFingersZoomControl.Instance.ObserveDeltaFromLastFrame
                .Subscribe(delta =>
                {
                    if (_inQuestMap && !_iconMoving)
                    {
                        cameraZoomSlider.value -= delta;
                    }
                }).AddTo(cameraZoomSlider);

            touchArea.OnScrollAsObservable()
                .Subscribe(delta =>
                {
                    if (_inQuestMap && !_iconMoving)
                    {
                        // Only the sign of the wheel counts: scrolling up zooms in by 0.1 and
                        // scrolling down zooms out by 0.1, whatever the wheel's magnitude.
                        cameraZoomSlider.value += (delta.scrollDelta.y > 0 ? -0.1f : 0.1f);
                    }
                }).AddTo(cameraZoomSlider);

            // Slider changes resize the camera only while the Quest scene is current.
            cameraZoomSlider.OnValueChangedAsObservable()
                .Where(_ => { return model.Loader.CurrentScene == SceneFlag.Quest; })
                .Subscribe(SetCameraSizeBySliderValue).AddTo(cameraZoomSlider);

            // State shared across the pointer handlers below: areaZone is the icon pressed on, and
            // renderer is the sprite whose tint is currently managed.
            QuestMapAreaZoneIcon areaZone = null;
            SpriteRenderer renderer = null;
            Func<Ray> ray = () => Camera.main.ScreenPointToRay(Input.mousePosition);
            Func<Ray, RaycastHit2D> getHit = (Ray r) => Physics2D.Raycast(r.origin, r.direction);
            touchArea
                .OnPointerDownAsObservable()
                .Where(d => d.button == UnityEngine.EventSystems.PointerEventData.InputButton.Left)
                .Where(d => !_iconMoving && !TwoFingersZoomControl.Instance.IsInTwoFingerMode)
                .Subscribe(d =>
                {
                    var hit = getHit(ray());
                    // Any collider plays the button sound. If the hit object has no
                    // QuestMapAreaZoneIcon, areaZone stays null, so dragging still pans the map.
                    if (hit.collider)
                    {
                        AudioManager.Instance.PlaySe(SystemSE.Button);

                        areaZone = hit.transform.GetComponent<QuestMapAreaZoneIcon>();
                        renderer = hit.transform.GetComponent<SpriteRenderer>();
                    }
                }).AddTo(Disposables);

            touchArea
                .OnPointerMoveAsObservable()
                .Where(d => !_iconMoving && !TwoFingersZoomControl.Instance.IsInTwoFingerMode)
                .Subscribe(d =>
                {
                    // With no pressed icon, a move either pans the camera while dragging or, with
                    // the button up, acts as hover highlighting.
                    if (areaZone == null)
                    {
                        if (d.Dragging)
                        {
                            Vector3 before = Camera.main.ScreenToWorldPoint(d.TouchPosition);
                            Vector3 after = Camera.main.ScreenToWorldPoint(d.PreData.TouchPosition);

                            // move is the previous world point minus the current one. A finger
                            // moving right by one world unit gives move.x = -1, so the map follows
                            // the finger.
                            Vector3 move = after - before;
                            MoveCamera(move);
                        }
                        else if (!d.CurrentlyDown)
                        {
                            RaycastHit2D hit = getHit(ray());
                            if (hit.collider)
                            {
                                // The tint is changed only when a different object is hovered: the
                                // old sprite returns to white and the new one is dimmed to half
                                // grey.
                                if (renderer == null || hit.collider.gameObject != renderer.gameObject)
                                {
                                    var found = hit.collider.GetComponent<SpriteRenderer>();

                                    if (renderer != null)
                                    {
                                        renderer.color = Color.white;
                                    }

                                    if (found != null)
                                    {
                                        found.color = new Color(0.5f, 0.5f, 0.5f);
                                    }

                                    renderer = found;
                                }
                            }
                            else
                            {
                                if (renderer != null)
                                {
                                    renderer.color = Color.white;
                                }
                            }
                        }
                    }
                    else
                    {
                        // While an icon is held down, its tint shows whether releasing now would
                        // select it. renderer here is the sprite captured at pointer-down.
                        var hit = getHit(ray());
                        if (hit.collider && hit.collider.gameObject == areaZone.gameObject)
                        {
                            renderer.color = new Color(0.5f, 0.5f, 0.5f);
                        }
                        else
                        {
                            renderer.color = Color.white;
                        }
                    }
                }).AddTo(Disposables);

            touchArea
                .OnPointerUpAsObservable()
                .Where(d => d.button == UnityEngine.EventSystems.PointerEventData.InputButton.Left)
                .Where(d => !_iconMoving && !TwoFingersZoomControl.Instance.IsInTwoFingerMode)
                .Subscribe(async d =>
                {
                    // _iconMoving blocks zooming, panning and new presses for the whole release,
                    // including the awaited animation.
                    _iconMoving = true;

                    if (areaZone != null)
                    {
                        var hit = getHit(ray());
                        // A release selects the icon only if it lands on the same icon that was
                        // pressed.
                        if (hit.collider && hit.collider.gameObject == areaZone.gameObject)
                        {
                            // The selected zone is published and the others cleared, then the
                            // dimmer is shown, the tint reset and the zoom controls hidden. After
                            // that the focus animation runs, and only then does the layer switch
                            // to the stage list.
                            PageModel.currentAreaZone.Value = areaZone.Entity;
                            PageModel.NotSelectedZoneClear.OnNext(Unity.Default);

                            PageModel.DimmerSetActive.OnNext(true);
                            renderer.color = Color.white;
                            ScaleObject.SetActive(false);

                            await OnClickIconPerformanceCoroutine(areaZone);

                            SceneModel.View.LayerFlag = ViewLayerFlagName.QuestStageList;
                        }

                        // The pressed icon is forgotten after every release, whether or not it was
                        // selected.
                        areaZone = null;
                    }

                    _iconMoving = false;
                }).AddTo(Disposables);

            TwoFingersZoomControl.Instance.ObserveIsInTwoFingerMode
                .Subscribe(_ =>
                {
                    // Entering or leaving two-finger mode cancels a pending icon press and
                    // restores its tint, so a pinch cannot end as a selection.
                    if (_inQuestMap && !_iconMoving)
                    {
                        if (areaZone != null)
                        {
                            renderer.color = Color.white;
                            areaZone = null;
                        }
                    }
                }).AddTo(Disposables);

            // A background change in the Quest scene recomputes the aspect and resets zoom to the
            // widest view.
            model.World.OnChangeBackground.Where(_ => model.Loader.CurrentScene == SceneFlag.Quest).Subscribe(ResetCamera).AddTo(Disposables);

            // The camera first travels to the new zone, and only after that does the unlock
            // animation start.
            PageModel.OnNewZoneAnimation.Subscribe(async icon =>
            {
                await Observable.FromCoroutine(_ => MoveCamera(icon.Entity));

                await NewZoneAnimation(icon);
            }).AddTo(Disposables);

            normalButton.OnClick(delegate { PageModel.Difficulty = StageDifficulty.Normal; });
            hardButton.OnClick(delegate { PageModel.Difficulty = StageDifficulty.Hard; });

            // A difficulty change updates the toggle buttons and requests a matching background.
            // The OnUpdateBackground handler below then loads that background and resets the
            // camera.
            PageModel.OnDifficulty.Subscribe(difficulty =>
            {
                SetDifficulty(difficulty);

                PageModel.UpdateBackground();
            }).AddTo(Disposables);

            PageModel.OnUpdateBackground.Subscribe(async bgSetting =>
            {
                await SceneModel.World.ChangeBackground(bgSetting.imagePath);

                ResetCamera(SceneModel.World.Background);
            }).AddTo(Disposables);
        }

        void SetDifficulty(StageDifficulty difficulty)
        {
            // The toggle appears only for main quests whose current area is challengeable on Hard.
            // It shows the button for the other difficulty, so on Normal only the Hard button is
            // visible.
            if (PageModel.SelectedQuestType == QuestType.Main && AreaService.Instance.IsChallengeableArea(PageModel.CurrentArea.Id, StageDifficulty.Hard))
            {
                normalButton.gameObject.SetActive(difficulty == StageDifficulty.Hard);
                hardButton.gameObject.SetActive(difficulty == StageDifficulty.Normal);
            }
            else
            {
                normalButton.gameObject.SetActive(false);
                hardButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Over 0.2 s the slider moves to 1, the camera to (0,0) keeping its z, and the icon to the
        /// iconPosition target. The loop stops before timeRate reaches 1 (about 0.98 at 60 fps), so
        /// the lines after it snap to the exact final values.
        /// </summary>
        private IEnumerator OnClickIconPerformanceCoroutine(QuestMapAreaZoneIcon areaZone)
        {
            float startSliderValue = cameraZoomSlider.value;
            Vector3 startCameraPosition = Camera.main.transform.position;
            Vector3 startIconPosition = areaZone.transform.position;
            for (float time = 0.0f; time < 0.2f; time += Time.deltaTime)
            {
                const float ANIM_TIME = 0.2f;
                var timeRate = time / ANIM_TIME;
                // Writing the slider also resizes the camera through the OnValueChanged
                // subscription while in the Quest scene.
                cameraZoomSlider.value = Mathf.Lerp(startSliderValue, 1.0f, timeRate);
                Camera.main.transform.position = Vector3.Lerp(startCameraPosition, new Vector3(0, 0, startCameraPosition.z), timeRate);
                areaZone.transform.position = Vector3.Lerp(startIconPosition, PageModel.GetQuestMapAreaZones().iconPosition.transform.position, timeRate);
                yield return null;
            }

            cameraZoomSlider.value = 1.0f;
            Camera.main.transform.position = new Vector3(0, 0, startCameraPosition.z);
            areaZone.transform.position = PageModel.GetQuestMapAreaZones().iconPosition.transform.position;
            yield return null;
        }

        /// <summary>
        /// Loads the temporary unlock object, places it at the zone and plays its animation while
        /// NonAnimationBlock is set. The SkeletonAnimation is returned as soon as playback starts,
        /// before the completion chain below has run.
        /// </summary>
        protected async Task<SkeletonAnimation> NewZoneAnimation(QuestMapAreaZoneIcon origin)
        {
            var icon = await QuestMapAnimationSetting.CreateInstance(origin.Entity).Load();
            icon.gameObject.transform.SetParent(PageModel.GetQuestMapAreaZones().transform);

            if (null != icon)
            {
                SceneModel.View.NonAnimationBlock = true;
                icon.transform.localScale = new Vector3(0.75f, 0.75f, 1.0f);

                // Entity positions are in hundredths of a world unit: PositionX 250 gives x = 2.5.
                // The icon is drawn 0.6 below the zone.
                icon.transform.position = new Vector3(origin.Entity.PositionX / 100f, origin.Entity.PositionY / 100f - 0.6f, 0);
                var skeleton = icon.GetComponent<SkeletonAnimation>();
                icon.gameObject.SetActive(true);
                skeleton.Initialize(true);

                //--新マップ解放アニメーションの再生シーケンス---

                var anim = skeleton.skeleton.Data.FindAnimation(origin.Entity.NewZoneAnimationName) ?? skeleton.skeleton.Data.Animations.FirstOrDefault();
                // The animation plays on track 0 without looping, so Complete fires once, when it
                // ends.
                skeleton.AnimationState.SetAnimation(0, anim, false);
                
                //完了されたタイミングで、マップ上に新規エリアのアイコンを表示する
                skeleton.AnimationState.Complete += delegate(TrackEntry entry)
                {
                    // When the animation completes, the real icon is shown, the temporary object
                    // is removed, the icon is initialised and the dimmer is shown.
                    origin.gameObject.SetActive(true);

                    icon.SetActive(false);
                    UnityEngine.Object.Destroy(icon);
                    PageModel.InitZoneIcon(origin);
                    PageModel.DimmerSetActive.OnNext(true);

                    // After 0.5 s the zone is selected and the same focus animation used for taps
                    // runs.
                    Observable.ReturnUnit().Delay(TimeSpan.FromSeconds(0.5)).Do(_ =>
                        {
                            PageModel.currentAreaZone.Value = origin.Entity;
                            PageModel.NotSelectedZoneClear.OnNext(Unity.Default);

                        }).SelectMany(_ => Observable.FromCoroutine(cancellationToken => { return OnClickIconPerformanceCoroutine(origin); })
                        ).Subscribe(_ =>
                        {
                            // After the focus animation, the new-zone flag is cleared, the latest
                            // stage is set and the layer switches to the stage list. Input is
                            // unblocked only after that switch.
                            PageModel.IsAppearNewZone = false;
                            PageModel.SetLatestStage();

                            SceneModel.View.LayerFlag = ViewLayerFlagName.QuestStageList;

                            SceneModel.View.NonAnimationBlock = false;
                        }); ;

                };

                //--ここまで---
            }

            return icon.GetComponent<SkeletonAnimation>();
        }

        /// <summary>
        /// Stores the sprite's width-to-height ratio and forces the widest zoom. A null sprite
        /// changes nothing.
        /// </summary>
        void ResetCamera(Sprite sprite)
        {
            if (sprite != null)
            {
                backgroundImageAspect = sprite.bounds.extents.x / sprite.bounds.extents.y;

                // Setting the slider to its current value raises no change event, so when it is
                // already 1 the size is applied directly.
                if (cameraZoomSlider.value == 1.0f)
                {
                    SetCameraSizeBySliderValue(1.0f);
                }
                else
                {
                    cameraZoomSlider.value = 1.0f;
                }
            }
        }

        /// <summary>
        /// Background width divided by height. It stays 0 until ResetCamera runs, and then
        /// MaxOrthographicSize / 0 is infinity, so there is no vertical clamp.
        /// </summary>
        private float backgroundImageAspect;

        /// <summary>
        /// Snaps the camera to the origin. Each frame it then adds to × timeRate, so the
        /// displacement builds up over 0.5 s and is clamped at every step.
        /// </summary>
        IEnumerator MoveCamera(AreaZoneEntity zone)
        {
            Camera.main.transform.position = new Vector3(0, 0, Camera.main.transform.position.z);
            var to = new Vector3(zone.PositionX / 100f, zone.PositionY / 100f, Camera.main.transform.position.z);
            const float ANIM_TIME = 0.5f;

            for (float time = 0.0f; time < ANIM_TIME; time += Time.deltaTime)
            {
                var timeRate = time / ANIM_TIME;

                MoveCamera(to * timeRate);

                yield return null;
            }

            yield return null;
        }

        private void MoveCamera(Vector3 delta)
        {
            // Every pan, from drags or from the zone move, is clamped right after it is applied.
            Camera.main.transform.position += delta;

            UpdateCameraPosition();
        }

        void SetCameraSizeBySliderValue(float ratio)
        {
            // For example, a ratio of 0.5 gives size 2.75.
            Camera.main.orthographicSize = Mathf.Lerp(MinOrthographicSize, MaxOrthographicSize, ratio);

            UpdateCameraPosition();
        }

        void UpdateCameraPosition()
        {
            // The horizontal range shrinks as the view widens. At size 3.5 px = 0, so there is no
            // horizontal pan; at size 2.0 the camera may move ±1.5.
            var px = MaxOrthographicSize - Camera.main.orthographicSize;
            var maxBgHeight = MaxOrthographicSize / backgroundImageAspect;
            var screenHeight = Camera.main.orthographicSize / Camera.main.aspect;
            // With background aspect 2, maxBgHeight = 1.75. At camera aspect 16/9 and size 2,
            // screenHeight = 1.125, so py = 0.625. Max(0, …) keeps the range from going negative.
            var py = Mathf.Max(0, maxBgHeight - screenHeight);

            var x = Mathf.Clamp(Camera.main.transform.position.x, -px, px);
            var y = Mathf.Clamp(Camera.main.transform.position.y, -py, py);

            var z = Camera.main.transform.position.z;

            Camera.main.transform.position = new Vector3(x, y, z);
        }

        protected override Task OnEnterPage(bool isFirstEnter)
        {
            // Each page entry starts at the widest zoom, whatever value the slider holds.
            SetCameraSizeBySliderValue(1.0f);
            var canvas = SceneManager.GetActiveScene().GetRootGameObjects().First(obj => obj.name == "SceneRoot");
            if (canvas != null)
            {
                var sceneWorld = canvas.GetComponentInChildren<SceneWorld>();
                if (sceneWorld != null && sceneWorld.BackgroundImage.sprite != null)
                {
                    var background = sceneWorld.BackgroundImage.sprite;

                    // The background sprite is rescaled to fit the screen through the SceneWorld
                    // found under the SceneRoot object.
                    sceneWorld.BackgroundImage.transform.localScale = ScreenUtil.GetScreenFitScale(background);
                }
            }

            return Task.CompletedTask;
        }

        protected override Task OnLeavePage()
        {
            return Task.CompletedTask;
        }

        protected override Task OnEnterViewLayer(bool isFirstEnter)
        {
            // Shows the zoom controls again, since selecting an icon hid them, and re-enables
            // pinch and scroll zoom.
            ScaleObject.SetActive(true);
            _inQuestMap = true;

            // The area name and difficulty buttons are refreshed on every entry to this layer.
            areaName.text = PageModel.CurrentArea.Name;

            SetDifficulty(PageModel.Difficulty);

            return Task.CompletedTask;
        }

        protected override Task OnLeaveViewLayer()
        {
            // This gates only zoom and two-finger handling; the pointer handlers check _iconMoving
            // alone.
            _inQuestMap = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Set only while this layer is active; gates zooming and the two-finger reset.
        /// </summary>
        bool _inQuestMap;
        /// <summary>
        /// Set for the whole of a release and its awaited focus animation; blocks zoom, pan and
        /// presses.
        /// </summary>
        bool _iconMoving;
    }
}
