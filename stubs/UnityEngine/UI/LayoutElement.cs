// Stand-in for Unity's UI package (UnityEngine.UI): plain behaviour, state is kept, nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Sizes that override a child's own for the layout group above it (-1: not set).</summary>
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        [SerializeField]
        private float m_MinWidth = -1;

        [SerializeField]
        private float m_MinHeight = -1;

        [SerializeField]
        private float m_PreferredWidth = -1;

        [SerializeField]
        private float m_PreferredHeight = -1;

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }

        public virtual float minWidth
        {
            get { return m_MinWidth; }
            set { m_MinWidth = value; }
        }

        public virtual float minHeight
        {
            get { return m_MinHeight; }
            set { m_MinHeight = value; }
        }

        public virtual float preferredWidth
        {
            get { return m_PreferredWidth; }
            set { m_PreferredWidth = value; }
        }

        public virtual float preferredHeight
        {
            get { return m_PreferredHeight; }
            set { m_PreferredHeight = value; }
        }
    }
}
