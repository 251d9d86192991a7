/*
 * Because this is a struct, each pass hands over a copy, so a receiver's changes stay with its
 * copy. Screen-space pointer positions sit beside the dragged element's world position and its
 * object references.
 */
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// ドラッグ＆ドロップの状態。DragAndDropSystem が更新し、各要素へ渡す。
    /// </summary>
    public struct DraggingStatus
    {
        public bool CurrentOnDragging;
        public Vector2 DragStartScreenPosition;
        public Vector2 PreviousScreenPosition;
        public Vector2 CurrentScreenPosition;
        public IDraggable DraggingElement;
        public Vector3 DraggingElementStartWorldPosition;
        public GameObject DraggingAvatar;
        public IDropTo HoverElement;
    }
}
