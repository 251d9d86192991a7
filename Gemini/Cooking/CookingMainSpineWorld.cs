/*
 * Holds the scene object that hosts a Spine character and the face marker that follows that
 * character's "face" bone. On Start it deactivates itself, destroys siblings that share its name,
 * then reactivates. SetSpineCharacter moves a character under the animation root.
 */
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Cooking
{
    public class CookingMainSpineWorld : MonoBehaviour
    {
        [SerializeField]
        private Transform spineAnimationRoot;

        [SerializeField]
        private BoneFollower faceMarker;

        public BoneFollower FaceMarker { get { return faceMarker; } }

        public Transform SpineAnimationRoot { get { return spineAnimationRoot; } }

        /// <summary>
        /// Sibling scan: the object is turned off while same-named siblings are destroyed, then
        /// turned back on.
        /// </summary>
        void Start()
        {
            gameObject.SetActive(false);
            var index = 0;
            var count = transform.parent.childCount;
            for (int i = 0; i < count; i++)
            {
                var child = transform.parent.GetChild(index).gameObject;
                if (child != gameObject && child != null && child.name == gameObject.name)
                {
                    Destroy(child);
                    child = null;
                    continue;
                }
                index++;
            }
            gameObject.SetActive(true);
        }

        public void SetSpineCharacter(SkeletonAnimation skeletonAnim, bool isLeft)
        {
            // Passing false keeps the character's local position, rotation and scale relative to
            // the new parent.
            skeletonAnim.transform.SetParent(spineAnimationRoot, false);
            if (isLeft)
            {
                // Only the left character binds the face marker, so a right character never moves
                // it.
                FaceMarker.SkeletonRenderer = skeletonAnim;
                FaceMarker.SetBone("face");
            }
        }
    }
}
