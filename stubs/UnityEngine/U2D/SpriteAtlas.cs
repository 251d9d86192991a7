// Stand-in for Unity's UnityEngine.U2D (sprite atlas): plain behaviour.
namespace UnityEngine.U2D
{
    /// <summary>An atlas of sprites found by name.</summary>
    public class SpriteAtlas : Object
    {
    }
}
