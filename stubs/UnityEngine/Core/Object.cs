// Stand-in for Unity's UnityEngine (engine core): plain behaviour, only the members the game calls.
namespace UnityEngine
{
    public partial class Object
    {
    }
}
