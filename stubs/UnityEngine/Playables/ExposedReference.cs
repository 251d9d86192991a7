// Stand-in for Unity's UnityEngine.Playables: plain behaviour, state is kept, nothing is played.
namespace UnityEngine
{
    /// <summary>A reference an asset makes to a scene object, by a name the director resolves.</summary>
    public struct ExposedReference<T> where T : Object
    {
        public PropertyName exposedName;
    }
}
