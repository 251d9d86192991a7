// Stand-in for Unity's UnityEngine (engine core): plain behaviour, only the members the game calls.
namespace UnityEngine
{
    public partial struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }
}
