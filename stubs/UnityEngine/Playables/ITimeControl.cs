// Stand-in for Unity's UnityEngine.Playables: plain behaviour, state is kept, nothing is played.
namespace UnityEngine.Playables
{
    /// <summary>A component a control track drives: told when its clip starts and stops, and the clip's time.</summary>
    public interface ITimeControl
    {
        void SetTime(double time);
        void OnControlTimeStart();
        void OnControlTimeStop();
    }
}
