// Stand-in for Unity's UI package (UnityEngine.UI): plain behaviour, state is kept, nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Nothing is drawn, so nothing is clipped.</summary>
    public class Mask : UIBehaviour
    {
    }
}
