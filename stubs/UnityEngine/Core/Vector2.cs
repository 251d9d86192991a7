// Stand-in for Unity's UnityEngine (engine core): plain behaviour, only the members the game calls.
namespace UnityEngine
{
    public partial struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
