/*
 * Holds a cut-in canvas with left and right slot transforms and exposes the two slot images.
 * Callers move a transform under either slot through one shared reparenting helper.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Scenario
{
    public class ScenarioCutinCanvas : MonoBehaviour
    {
        [SerializeField] private Canvas cutinCanvas;

        [SerializeField] private RectTransform leftRectTransform;

        [SerializeField] private RectTransform rightRectTransform;

        [SerializeField] private Image leftImage;
        public Image LeftImage => leftImage;

        [SerializeField] private Image rightImage;
        public Image RightImage => rightImage;

        public void SetLeftTransformChild(Transform child)
        {
            SetTransformChild(this.leftRectTransform, child);
        }

        public void SetRightTransformChild(Transform child)
        {
            SetTransformChild(this.rightRectTransform, child);
        }

        private void SetTransformChild(RectTransform parent, Transform child)
        {
            // worldPositionStays is false, so the child keeps its local position, rotation and
            // scale and is placed relative to the new slot, not where it was on screen.
            child.SetParent(parent, false);
        }
    }
}
