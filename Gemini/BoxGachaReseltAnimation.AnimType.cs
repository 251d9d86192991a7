namespace Gemini
{
    public partial class BoxGachaReseltAnimation
    {
        /// <summary>The box animation Play runs (its animationNumber): 1 the first box, 2 the second.</summary>
        public enum AnimType
        {
            /// <summary>A featured prize was drawn.</summary>
            OnePush = 1,
            /// <summary>No featured prize was drawn.</summary>
            NoneOnePush = 2,
        }
    }
}
