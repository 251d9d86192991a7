/*
 * Tracks one pointer on a UI element and publishes a per-frame snapshot of press, release, drag
 * and mouse movement. Pointer event handlers write position and pressed state into a shared
 * PointerMoveData. Update then derives edge flags and deltas by comparing with the previous
 * frame's copy in PreData, emits when something changed, and copies the current values into
 * PreData. Subscribers receive the same instance every time, refilled each frame. Enter and exit
 * set IsEntered and pass it to action.
 */
using System;
using GeServerAgent.Utility;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Gemini
{
    [DisallowMultipleComponent]
    public class ObservablePointerMoveTrigger : ObservableTriggerBase, IDragHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// PreData holds the prior frame's values, but PressPosition and ToPressPositionDelta are
        /// never copied into it.
        /// </summary>
        public class PointerMoveData
        {
            public Vector2 TouchPosition;
            public Vector2 DraggingDelta;
            public Vector2 PressPosition;
            public Vector2 ToPressPositionDelta;

            public int PointerID;
            public bool CurrentlyDown;
            public int TouchesCount;

            public bool PressDown;
            public bool ReleaseUp;

            public Vector2 MousePosition = Vector2.zero;
            public Vector2 MouseDelta = Vector2.zero;

            /// <summary>
            /// This is false on the press frame, because DraggingDelta is only computed when the
            /// pointer was down in both frames.
            /// </summary>
            public bool Dragging
            {
                get
                {
                    return CurrentlyDown && DraggingDelta != Vector2.zero;
                }
            }

            public PointerMoveData PreData = null;
        }

        Subject<PointerMoveData> onMove;

        PointerMoveData data;

        public bool IsEntered = false;

        public Action<bool> action;

        private void Update()
        {
            if (data == null)
            {
                data = new PointerMoveData();
                data.PreData = new PointerMoveData();
            }

            // Ends a press that no matching pointer-up cleared, once no touch and no left mouse
            // button remain.
            if (data.CurrentlyDown && Input.touchCount == 0 && !Input.GetMouseButton(0))
                data.CurrentlyDown = false;

            data.TouchesCount = Input.touchCount;
            // PressDown and ReleaseUp are each true for just the one frame on which the pressed
            // state flips.
            data.PressDown = data.CurrentlyDown && !data.PreData.CurrentlyDown;
            data.ReleaseUp = !data.CurrentlyDown && data.PreData.CurrentlyDown;
            // Example: a previous touch at (10,10) and a current one at (13,14) while held gives
            // (3,4).
            data.DraggingDelta = (data.CurrentlyDown && data.PreData.CurrentlyDown) ? data.TouchPosition - data.PreData.TouchPosition : Vector2.zero;
            data.MousePosition = Input.mousePosition;
            data.MouseDelta = data.MousePosition - data.PreData.MousePosition;
            //ポインターが動いていない場合、ReleaseUp==trueが持続し、最後のPositionがpreDataに代入されることを防ぐ
            if (data.PreData != null)
            {
                // A release is always sent, even after the pointer has left the element. Any other
                // update needs the pointer inside plus a press or mouse movement.
                if (data.ReleaseUp || (IsEntered && (data.CurrentlyDown || data.PressDown || data.MouseDelta != Vector2.zero)))
                {
                    if (onMove != null)
                        onMove.OnNext(data);
                }
            }

            // Values are copied field by field so PreData stays the same object for the next
            // comparison.
            data.PreData.PointerID = data.PointerID;
            data.PreData.TouchPosition = data.TouchPosition;
            data.PreData.DraggingDelta = data.DraggingDelta;
            data.PreData.CurrentlyDown = data.CurrentlyDown;
            data.PreData.TouchesCount = data.TouchesCount;
            data.PreData.PressDown = data.PressDown;
            data.PreData.ReleaseUp = data.ReleaseUp;
            data.PreData.MousePosition = data.MousePosition;
            data.PreData.MouseDelta = data.MouseDelta;
        }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            IsEntered = true;
            ActivateAction();
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            IsEntered = false;
            ActivateAction();
        }

        private void ActivateAction()
        {
            if (action != null)
            {
                action(IsEntered);
            }
        }

        /// <summary>
        /// interacble の影響を受けない
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            // Only the first pointer to press is tracked. Later pointers set CurrentlyDown but
            // leave PointerID and PressPosition alone.
            if (!data.CurrentlyDown)
            {
                data.PointerID = eventData.pointerId;
                data.PressPosition = eventData.position;
                data.DraggingDelta = Vector2.zero;
            }
            if (data.PointerID == eventData.pointerId)
                data.TouchPosition = eventData.position;
            data.CurrentlyDown = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Releases from other pointers are ignored.
            if (data.PointerID == eventData.pointerId)
            {
                data.CurrentlyDown = false;
                data.TouchPosition = eventData.position;
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (data.PointerID == eventData.pointerId)
            {
                data.TouchPosition = eventData.position;
                // This is the offset from where the press began, as reported by the event system.
                data.ToPressPositionDelta = eventData.position - eventData.pressPosition;
            }
        }

        public IObservable<PointerMoveData> OnPointerMoveAsObservable()
        {
            return onMove ?? (onMove = new Subject<PointerMoveData>());
        }

        protected override void RaiseOnCompletedOnDestroy()
        {
            if (onMove != null) onMove.OnCompleted();
        }
    }

    public static class ObservablePointerDragExtensions
    {
        /// <summary>
        /// Works on any UIBehaviour; a missing component yields an empty stream.
        /// </summary>
        public static IObservable<ObservablePointerMoveTrigger.PointerMoveData> OnPointerMoveAsObservable(this UIBehaviour component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<ObservablePointerMoveTrigger.PointerMoveData>();
            return component.gameObject.GetOrAddComponent<ObservablePointerMoveTrigger>().OnPointerMoveAsObservable();
        }
    } 
}
