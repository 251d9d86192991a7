// Stand-in for the Unity player's main loop: the host (stubs/Player, or a test) calls RunFrame once
// a frame. Other stand-ins (UniRx, DOTween, Spine) hook their per-frame work onto these events.
namespace UnityEngine
{
    public static partial class EngineLoop
    {
        /// <summary>Raised once a frame, after the scripts' Update calls.</summary>
        public static event System.Action Updated;

        /// <summary>Raised once a frame, after the scripts' LateUpdate calls.</summary>
        public static event System.Action LateUpdated;

        /// <summary>Raised once a frame, at the end of the frame.</summary>
        public static event System.Action EndOfFrame;
    }
}
