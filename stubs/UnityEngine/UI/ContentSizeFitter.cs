// Stand-in for Unity's UI package (UnityEngine.UI): plain behaviour, state is kept, nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        [SerializeField]
        protected FitMode m_HorizontalFit = FitMode.Unconstrained;

        [SerializeField]
        protected FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode horizontalFit
        {
            get { return m_HorizontalFit; }
            set { m_HorizontalFit = value; }
        }

        public FitMode verticalFit
        {
            get { return m_VerticalFit; }
            set { m_VerticalFit = value; }
        }

        public virtual void SetLayoutHorizontal()
        {
            HandleSelfFittingAlongAxis(0);
        }

        public virtual void SetLayoutVertical()
        {
            HandleSelfFittingAlongAxis(1);
        }

        /// <summary>Sizes the rect to its layout elements' preferred size along the axis.</summary>
        private void HandleSelfFittingAlongAxis(int axis)
        {
            FitMode fitting = axis == 0 ? m_HorizontalFit : m_VerticalFit;
            var rect = transform as RectTransform;
            if (fitting == FitMode.Unconstrained || rect == null) return;
            rect.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, LayoutUtility.GetPreferredSize(rect, axis));
        }
    }
}
