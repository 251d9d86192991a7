/*
 * The dragged side of drag and drop: pointer events go out through four settable callbacks, and
 * the On methods take each stage of a drag with its DraggingStatus.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Gemini
{
    /// <summary>
    /// ドラッグできる要素。DragAndDropSystem から呼ばれる。
    /// </summary>
    public interface IDraggable
    {
        Transform ElementTransform { get; }
        System.Action<IDraggable, PointerEventData> PointerEventOnInitializePotentialDrag { get; set; }
        System.Action<IDraggable, PointerEventData> PointerEventOnBeginDrag { get; set; }
        System.Action<IDraggable, PointerEventData> PointerEventOnDrag { get; set; }
        System.Action<IDraggable, PointerEventData> PointerEventOnEndDrag { get; set; }

        void OnInitializePotentialDrag(DraggingStatus status);
        /// <summary>
        /// The element hands back through draggingAvatar the object to show while dragging.
        /// </summary>
        void OnBeginDrag(DraggingStatus status, out GameObject draggingAvatar);
        void OnDrag(DraggingStatus status);
        void OnEndDrag(DraggingStatus status);
        /// <summary>
        /// Separate methods tell an end with a drop from a cancelled drag.
        /// </summary>
        void OnEndDragWithDrop(DraggingStatus status);
        void OnCancelDrag(DraggingStatus status);
    }
}
