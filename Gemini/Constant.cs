namespace Gemini
{
    /// <summary>Fixed values the screens share.</summary>
    public static class Constant
    {
        public static class Animation
        {
            public static class Direction
            {
                /// <summary>The variation numbers of a unit's animation by the way it faces.</summary>
                public static class Type
                {
                    /// <summary>Facing the viewer: the unit's default variation (0).</summary>
                    public const int FRONT = 0;
                }
            }
        }
    }
}
