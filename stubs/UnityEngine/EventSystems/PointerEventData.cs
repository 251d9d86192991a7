// Stand-in for Unity's UI package (UnityEngine.EventSystems): plain behaviour, no input device is read.
namespace UnityEngine.EventSystems
{
    /// <summary>One pointer's event: where it is, where it was pressed, and what it drags.</summary>
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public GameObject pointerDrag { get; set; }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }
    }
}
