// Stand-in for Unity's UI package (UnityEngine.EventSystems): plain behaviour, no input device is read.
namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components: the lifecycle methods and the change notices are virtual so the
    /// components can override them.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnTransformChildrenChanged() { }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }
}
