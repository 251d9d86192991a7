// Stand-in for Unity's Timeline package (UnityEngine.Timeline): plain behaviour, nothing is played.
namespace UnityEngine.Timeline
{
    public class TimelineClip
    {
        public Object asset { get; set; }
        public string displayName { get; set; }
        public double start { get; set; }
        public double duration { get; set; }

        public double end
        {
            get { return start + duration; }
        }
    }
}
