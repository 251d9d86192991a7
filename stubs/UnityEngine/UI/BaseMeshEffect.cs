// Stand-in for Unity's UI package (UnityEngine.UI): plain behaviour, state is kept, nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Base of the effects that change a graphic's mesh before it is drawn.</summary>
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        public abstract void ModifyMesh(VertexHelper vh);
    }
}
