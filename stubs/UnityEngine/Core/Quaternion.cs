// Stand-in for Unity's UnityEngine (engine core): plain behaviour, only the members the game calls.
namespace UnityEngine
{
    public partial struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }
}
