/*
 * Shows one page of a gacha preview: the page sprite and, when a unit id is given, that unit's
 * Spine animation copied into one SkeletonGraphic, or into two for a two-for-one unit. Initialize
 * starts the asynchronous load and a per-frame update. Once a skeleton is set up, the update
 * replays the animation whenever every track on a graphic has finished, and a click that hits the
 * rendered mesh plays the next one. Both the update and the click handlers advance the same
 * animIndex, so the three clips always play in turn. While a pointer is held on either button, the
 * resetInterval callback runs every frame.
 */
using System;
using GeServerAgent.Model.Service;
using Spine.Unity;
using UniRx;
using UniRx.Triggers;
using System.Linq;
using Gemini.Resource;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Gemini
{
    public class GachaViewPage : MonoBehaviour
    {
        [SerializeField] private Image             image;
        [SerializeField] private Button            pageButton;
        [SerializeField] private Button            unitDetailButton;
        [SerializeField] private SkeletonGraphic   skeletonGraphic;
        [SerializeField] private SkeletonGraphic   subSkeletonGraphic;
        [SerializeField] private GameObject        unitObjects;
        /// <summary>
        /// Clip names played in a loop; animIndex points at the next one to play.
        /// </summary>
        private                  string[]          animName = {"stand", "attack_unique", "attack_special"};
        private                  SkeletonAnimation anim;
        private                  SkeletonAnimation animSub;
        /// <summary>
        /// Shared by PlayAnimation and PlayAnimations, so a two-for-one pair always shows the same
        /// clip on both graphics.
        /// </summary>
        private                  int               animIndex;
        /// <summary>
        /// Set and cleared by the pointer handlers on pageButton and unitDetailButton, and read
        /// once per frame by UpdateAnimation.
        /// </summary>
        private                  bool              isPointerDown;

        public void Initialize(
            Sprite sprite,
            long? unitId,
            Action resetInterval,
            Action<long> showUnitDetailDialog,
            Camera camera)
        {
            image.sprite = sprite;
            // Without a unit id, only the sprite is shown: no load runs, no per-frame update is
            // registered, and no buttons are wired.
            if (unitId == null)
            {
                return;
            }

            var castUnitId = (long)unitId;
            var isTwoForOne = UnitService.Instance.IsTwoForOneUnit(castUnitId);

            // Emits once right away, so the async load starts now; the lambda is async void, so
            // Initialize returns before the skeleton exists.
            Observable.ReturnUnit()
                      .Subscribe(async _ =>
                       {
                           if (isTwoForOne)
                           {
                               await SetAnimations(castUnitId, showUnitDetailDialog, camera);
                           }
                           else
                           {
                               await SetAnimation(castUnitId, showUnitDetailDialog, camera);
                           }
                       })
                      .AddTo(this);

            // Runs every frame from now on, but does nothing visible until a load has set anim.
            this.gameObject.UpdateAsObservable()
                .Subscribe(_ =>
                {
                    UpdateAnimation(resetInterval, isTwoForOne);
                })
                .AddTo(this);
        }

        private void UpdateAnimation(Action resetInterval, bool isTwoForOne)
        {
            if (isTwoForOne)
            {
                if (anim != null && skeletonGraphic != null && subSkeletonGraphic != null)
                {
                    var animations    = skeletonGraphic.AnimationState?.Tracks?.Items;
                    var subAnimations = subSkeletonGraphic.AnimationState?.Tracks?.Items;
                    // For a pair, the clip is replayed when either graphic has finished all its
                    // tracks, or has no track list.
                    if (animations == null || (animations.All(t => t == null || t.IsComplete) ||
                                               subAnimations == null || subAnimations.All(t => t == null || t.IsComplete)))
                    {
                        PlayAnimations();
                    }
                }
            }
            else
            {
                if (anim != null && skeletonGraphic != null)
                {
                    var animations = skeletonGraphic.AnimationState?.Tracks?.Items;
                    if (animations == null || animations.All(t => t == null || t.IsComplete))
                    {
                        PlayAnimation();
                    }
                }
            }

            // Runs every frame the pointer is held, not just once per press.
            if (isPointerDown)
            {
                resetInterval?.Invoke();
            }
        }

        private async System.Threading.Tasks.Task SetAnimation(
            long unitId,
            Action<long> showUnitDetailDialog,
            Camera camera)
        {
            var animationGameObject = await SpineAnimationManager.Instance.LoadUnitAnimationAsync(
                unitId,
                Constant.Animation.Direction.Type.FRONT);
            // If the load returns nothing, anim stays null, so UpdateAnimation and PlayAnimation
            // keep doing nothing.
            if (animationGameObject != null && skeletonGraphic != null)
            {
                anim = animationGameObject.GetComponent<SkeletonAnimation>();
                SetAndInitializeSkeleton(skeletonGraphic, anim);
                PlayAnimation();
                // Applies the new animation at zero elapsed time and rebuilds the mesh, so the
                // first pose is drawn before any real frame update.
                UpdateSkeleton(skeletonGraphic);
                SetUpCommonMove(unitId, showUnitDetailDialog);

                var collider = skeletonGraphic.gameObject.GetComponent<MeshCollider>();
                // A click counts only if the ray from the mouse hits the skeleton's current mesh
                // within 100 units; a click on the page's empty area is ignored.
                pageButton.OnClickAsObservable().Subscribe(x =>
                { 
                    var ray = camera.ScreenPointToRay(Input.mousePosition);
                    // The collider mesh is refreshed at click time so the hit test matches the
                    // pose on screen right now.
                    collider.sharedMesh = skeletonGraphic.GetLastMesh();
                    if (collider.Raycast(ray, out var hit, 100.0f)) 
                    {
                        PlayAnimation();
                    }
                });
            }
        }

        private async System.Threading.Tasks.Task SetAnimations(
           long unitId,
           Action<long> showUnitDetailDialog,
           Camera camera)
        {
            // The second graphic is turned on before the load starts, even if the load later
            // fails.
            subSkeletonGraphic.gameObject.SetActive(true);
            var animationGameObjects = await SpineAnimationManager.Instance.LoadUnitAnimationsAsync(
                unitId,
                Constant.Animation.Direction.Type.FRONT);
            // Setup stops here only when both graphics are missing or the load returned no array.
            if ((skeletonGraphic == null &&
                subSkeletonGraphic == null) || animationGameObjects == null)
            {
                return;
            }

            var loadedGameObjects = animationGameObjects.Where(animation => animation != null).ToArray();

            // At least two loaded objects are needed; the first two non-null ones go to the main
            // and sub graphics in that order.
            if (loadedGameObjects.Length < 2)
            {
                return;
            }

            anim = loadedGameObjects[0].GetComponent<SkeletonAnimation>();
            SetAndInitializeSkeleton(skeletonGraphic, anim);

            animSub = loadedGameObjects[1].GetComponent<SkeletonAnimation>();
            SetAndInitializeSkeleton(subSkeletonGraphic, animSub);

            // Places the two graphics relative to each other from the loaded objects' transforms.
            ReflectPosition(animationGameObjects[0].transform, animationGameObjects[1].transform);

            PlayAnimations();
            UpdateSkeleton(skeletonGraphic);
            UpdateSkeleton(subSkeletonGraphic);
            SetUpCommonMove(unitId, showUnitDetailDialog);

            var collider    = skeletonGraphic.gameObject.GetComponent<MeshCollider>();
            var colliderSub = subSkeletonGraphic.gameObject.GetComponent<MeshCollider>();
            pageButton.OnClickAsObservable().Subscribe(x =>
            {
                var ray = camera.ScreenPointToRay(Input.mousePosition);
                collider.sharedMesh    = skeletonGraphic.GetLastMesh();
                colliderSub.sharedMesh = subSkeletonGraphic.GetLastMesh();
                if (collider.Raycast(ray, out var hit, 100.0f) || colliderSub.Raycast(ray, out var hitSub, 100.0f))
                {
                    PlayAnimations();
                }
            });
        }

        private void ReflectPosition(
            Transform firstAnimTransform,
            Transform secondAnimTransform)
        {
            // Reads referencePixelsPerUnit from the CanvasScaler on the main layer canvas of the
            // parent SceneView and passes it to the position utility with the two graphics.
            var pixelsPerUnit = GetComponentInParent<SceneView>().GetLayerCanvas(SceneView.Order.Main)
                                                                 .GetComponent<CanvasScaler>()
                                                                 .referencePixelsPerUnit;
            TwoForOneUnitUtility.ReflectOriginalPosition(firstAnimTransform, secondAnimTransform, skeletonGraphic, subSkeletonGraphic, pixelsPerUnit, false);
        }

        private void SetAndInitializeSkeleton(SkeletonGraphic skeleton, SkeletonAnimation animation)
        {
            skeleton.skeletonDataAsset = animation.SkeletonDataAsset;
            skeleton.Initialize(true);
        }

        private void UpdateSkeleton(SkeletonGraphic skeleton)
        {
            // Zero delta applies the state just set without moving time forward.
            skeleton.Update(0);
            skeleton.UpdateMesh();
        }

        private void SetUpCommonMove(long unitId, Action<long> showUnitDetailDialog)
        {
            unitObjects.SetActive(true);
            AddHoldAction(pageButton);
            AddHoldAction(unitDetailButton);

            // Passes the unit id captured at setup, so the dialog opens for the unit this page was
            // built with.
            unitDetailButton.onClick.AddListener(() => showUnitDetailDialog?.Invoke(unitId));
        }

        private void AddHoldAction(Button button)
        {
            button.OnPointerDownAsObservable()
                  .Subscribe(_ => isPointerDown = true)
                  .AddTo(this);

            button.OnPointerUpAsObservable()
                  .Subscribe(_ => isPointerDown = false)
                  .AddTo(this);
        }

        private void PlayAnimation()
        {
            if (anim == null || skeletonGraphic == null)
            {
                return;
            }

            skeletonGraphic.AnimationState.SetAnimation(0, animName[animIndex], false);

            // Wraps over the three names: 0, then 1, then 2, then back to 0.
            animIndex = (animIndex + 1) % animName.Length;
        }

        private void PlayAnimations()
        {
            if (anim == null || skeletonGraphic == null || subSkeletonGraphic == null)
            {
                return;
            }

            // Both graphics start the same clip on track 0 without looping, so their completion
            // checks usually fire on the same frame.
            skeletonGraphic.AnimationState.SetAnimation(0, animName[animIndex], false);
            subSkeletonGraphic.AnimationState.SetAnimation(0, animName[animIndex], false);

            animIndex = (animIndex + 1) % animName.Length;
        }
    }
}
