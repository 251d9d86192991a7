// Stand-in for Unity's UnityEngine.Random: a seedable generator over System.Random.
namespace UnityEngine
{
    public static partial class Random
    {
        static System.Random s_random = new System.Random();

        public static float value => (float)s_random.NextDouble();

        /// <summary>A float in [min, max] (both ends included, as Unity's).</summary>
        public static float Range(float min, float max) => min + (max - min) * (float)s_random.NextDouble();

        /// <summary>An int in [min, max) (max excluded, as Unity's); min when the range is empty.</summary>
        public static int Range(int min, int max) => max > min ? s_random.Next(min, max) : min;

        public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3f);

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float angle = Range(0f, Mathf.PI * 2f);
                float r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
            }
        }

    }
}
