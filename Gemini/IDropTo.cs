/*
 * The receiving side of drag and drop: pointer enter and exit go out through settable callbacks,
 * and hover enter and exit come in with the drag's status.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Gemini
{
    /// <summary>
    /// ドロップを受ける要素。DragAndDropSystem から呼ばれる。
    /// </summary>
    public interface IDropTo
    {
        Transform ElementTransform { get; }
        System.Action<IDropTo, PointerEventData> PointerEventOnPointerEnter { get; set; }
        System.Action<IDropTo, PointerEventData> PointerEventOnPointerExit { get; set; }

        void OnDraggingHoverEnter(DraggingStatus status);
        void OnDraggingHoverExit(DraggingStatus status);

        /// <summary>
        /// Matches Component.GetComponentInParent, so a component implementing this interface meets
        /// it with no extra code.
        /// </summary>
        T GetComponentInParent<T>();
    }
}
