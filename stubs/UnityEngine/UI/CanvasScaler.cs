// Stand-in for Unity's UI package (UnityEngine.UI): plain behaviour, state is kept, nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField]
        protected float m_ReferencePixelsPerUnit = 100;

        public float referencePixelsPerUnit
        {
            get { return m_ReferencePixelsPerUnit; }
            set { m_ReferencePixelsPerUnit = value; }
        }
    }
}
