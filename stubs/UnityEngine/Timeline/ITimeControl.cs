// Stand-in for Unity's Timeline package (UnityEngine.Timeline): plain behaviour, nothing is played.
namespace UnityEngine.Timeline
{
    /// <summary>A component a control clip drives: told when the clip starts and stops and of its time.</summary>
    public interface ITimeControl
    {
        void OnControlTimeStart();

        void OnControlTimeStop();

        void SetTime(double time);
    }
}
