// Stand-in for Unity's UI package (UnityEngine.UI): plain behaviour, state is kept, nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>In Unity it finds the graphics under a pointer; nothing is drawn here, so it is only switched on and off.</summary>
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
