/*
 * Shows one Spine skeleton at a time on a timer and hides it again when its animation completes.
 * It also places up to two character skeletons under a shared root. Initialize hides every
 * skeleton when the model signals, starts each skeleton inactive, and every 180 seconds picks an
 * index by chapter. It then sets the render queue of the character materials from unitRenderQueue
 * at that index and plays the skeleton's first animation once. SetSpineCharacter sets the
 * face-marker target and subAngler, which change both render-queue updates and index choice.
 */
using Spine;
using Spine.Unity;
using UnityEngine;
using UniRx;
using TrackEntry = Spine.TrackEntry;

namespace Gemini.Fishing
{
    public class FishingMainSpineWorld : MonoBehaviour
    {
        [SerializeField] private Transform spineAnimationRoot;
        [SerializeField] private BoneFollower faceMarker;
        [SerializeField] private SpriteRenderer r;
        [SerializeField] private SkeletonAnimation[] fishingBears;
        private SkeletonAnimation subAngler;
        /// <summary>
        /// Indexed with the same index as fishingBears, so it needs entries up to the highest index
        /// GetRandomIndexByChapter can return.
        /// </summary>
        [SerializeField] private int[] unitRenderQueue;
        
        public BoneFollower FaceMarker => faceMarker;
        public void Initialize(SceneModel sceneMode)
        {
            var model = sceneMode.FindModel<FishingModel>();
            
            model.OnOffBearsAnimation.Subscribe(u =>
            {
                OffBearsAnimation();
            }).AddTo(this);
            
            
            foreach (var skAnim in fishingBears)
            {
                skAnim.Initialize(true);
                skAnim.gameObject.SetActive(false);
                // Hides the skeleton once its single non-looping play finishes.
                skAnim.AnimationState.Complete += entry =>
                {
                    skAnim.gameObject.SetActive(false);
                };
            }
            //再生
            Observable.Interval(System.TimeSpan.FromSeconds(180)).Do(_ =>
                {
                    // Chapters above 4 never trigger a play.
                    if (model.Chapter>4) return;
                    var index = GetRandomIndexByChapter(model.Chapter);
                    var enterTable = fishingBears[index];
                    // sharedMaterial is changed, so every renderer using that material gets the
                    // new render queue.
                    FaceMarker.SkeletonRenderer.GetComponent<MeshRenderer>().sharedMaterial.renderQueue =
                        unitRenderQueue[index];
                    if (subAngler != null)
                    {
                        subAngler.GetComponent<MeshRenderer>()
                            .sharedMaterial.renderQueue = unitRenderQueue[index];
                    }
                    enterTable.gameObject.SetActive(true);
                    // The first animation in the skeleton data is used, played on track 0 without
                    // looping.
                    var enterAnimationName=enterTable.skeletonDataAsset.GetSkeletonData(false).Animations.Items[0].Name;
                    enterTable.AnimationState.SetAnimation(0,enterAnimationName, false);
                }
            ).Subscribe(_ => { }).AddTo(this);

        }
        public void OffBearsAnimation()
        {
            foreach (var anim in fishingBears)
            {
                anim.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// In chapter 4 with subAngler set, Random.Range(0, 10) yields 0 to 9, so values 5 to 9
        /// return 7 and 0 to 4 return 4, an even split. In chapter 4 without subAngler the result
        /// is 4 to 7, because the integer upper bound is exclusive. Any other chapter gives 0 to 3.
        /// </summary>
        public int GetRandomIndexByChapter(long chapter)
        {
            switch (chapter)
            {
                case 4 when subAngler!=null:
                    if (Random.Range(0, 10) > 4)
                    {
                        return 7;
                    }
                    else
                    {
                        return 4;
                    }
                case 4 when subAngler==null:
                    return Random.Range(4, 8);
                default:
                    return Random.Range(0, 4);
            }
        }
        
        /// <summary>
        /// Both sides are moved under spineAnimationRoot keeping local transform and sorting layer
        /// Character. The left one becomes the FaceMarker's renderer following bone face; otherwise
        /// it is stored as subAngler.
        /// </summary>
        public void SetSpineCharacter(SkeletonAnimation skeletonAnim,bool isLeft )
        {
            skeletonAnim.gameObject.GetComponent<MeshRenderer>().sortingLayerName ="Character";
            skeletonAnim.transform.SetParent(spineAnimationRoot, false);
            if(isLeft)
            {
                FaceMarker.SkeletonRenderer = skeletonAnim;
                FaceMarker.SetBone("face");
                return;
            }
            else
            {
                subAngler = skeletonAnim;
            }
        }
    }
}
