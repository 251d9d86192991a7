// Stand-in for Unity's Timeline package (UnityEngine.Timeline): plain behaviour, nothing is played.
namespace UnityEngine.Timeline
{
    /// <summary>A component that a control track drives by time.</summary>
    public interface ITimeControl
    {
        void SetTime(double time);
        void OnControlTimeStart();
        void OnControlTimeStop();
    }
}
