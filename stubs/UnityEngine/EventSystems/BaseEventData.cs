// Stand-in for Unity's UI package (UnityEngine.EventSystems): plain behaviour, no input device is read.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }
}
