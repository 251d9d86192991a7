/*
 * Coordinates drag and drop between registered draggable elements and drop targets by subscribing
 * to their pointer events and keeping one shared DraggingStatus. A drag runs through initialize,
 * begin, drag and end for a single pointer id. Pointer enter and exit on targets track the hovered
 * target, and a drag that ends over a target counts as a drop. Each step calls the element first
 * and then raises the matching public event. CancelDrag resets the state on a second begin, on
 * disable, and, when the flags are set, on a right click or multi-touch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Gemini
{
    /// <summary>
    /// ドラッグアンドドロップのゲーム中のデータを持つクラス
    /// </summary>
    public class DragAndDropSystem : MonoBehaviour
    {
        [SerializeField]
        private bool _enableHoverEventWhenNotDragging;

        /// <summary>
        /// The sets make registration idempotent: an element that is already present is not
        /// subscribed a second time.
        /// </summary>
        [SerializeField]
        private HashSet<IDraggable> _dragableElements = new HashSet<IDraggable>();

        [SerializeField]
        private HashSet<IDropTo> _droppedOnElements = new HashSet<IDropTo>();

        [SerializeField]
        private bool _cancelWhenMouseRightClick;

        [SerializeField]
        private bool _cancelWhenMultipleTouch;

        /// <summary>
        /// Pointer that began the current drag; drag and end events from any other pointer are
        /// ignored.
        /// </summary>
        private int _pointerId;

        private DraggingStatus _status;

        public DraggingStatus Status => this._status;

        // Event

        public event Action<IDraggable, DraggingStatus> EvOnInitializePotentialDrag;

        public event Action<DraggingStatus> EvOnBeginDrag;

        public event Action<DraggingStatus> EvOnDrag;

        public event Action<DraggingStatus> EvOnEndDrag;

        public event Action<DraggingStatus> EvOnEndDragWithDrop;

        public event Action<DraggingStatus> EvOnCancelDrag;

        public event Action<IDropTo, DraggingStatus> EvOnDraggingHoverEnter;

        public event Action<IDropTo, DraggingStatus> EvOnDraggingHoverExit;

        public void AddDragable(IDraggable dragableElement)
        {
            if (this._dragableElements.Contains(dragableElement) == false)
            {
                dragableElement.PointerEventOnInitializePotentialDrag += this.OnInitializePotentialDrag;
                dragableElement.PointerEventOnBeginDrag += this.OnBeginDrag;
                dragableElement.PointerEventOnDrag += this.OnDrag;
                dragableElement.PointerEventOnEndDrag += this.OnEndDrag;
                this._dragableElements.Add(dragableElement);
            }
        }
        public void AddDragable(IEnumerable<IDraggable> dragables)
        {
            foreach (var dragable in dragables)
            {
                this.AddDragable(dragable);
            }
        }

        /// <summary>
        /// このシステムにドロップ対象場所を追加する
        /// </summary>
        /// <param name="dropOnElement"></param>
        public void AddDropTo(IDropTo dropOnElement)
        {
            if (this._droppedOnElements.Contains(dropOnElement) == false)
            {
                dropOnElement.PointerEventOnPointerEnter += this.OnPointerEnter;
                dropOnElement.PointerEventOnPointerExit += this.OnPointerExit;
                this._droppedOnElements.Add(dropOnElement);
            }
        }

        /// <summary>
        /// このシステムにドロップ対象場所を追加する
        /// </summary>
        public void AddDropTo(IEnumerable<IDropTo> dropToElements)
        {
            foreach(var dropToElement in dropToElements)
            {
                this.AddDropTo(dropToElement);
            }
        }

        #region event handler

        /// <summary>
        /// Runs on press, before any drag starts, and does not check whether a drag is already in
        /// progress; it only records positions.
        /// </summary>
        private void OnInitializePotentialDrag(IDraggable element, PointerEventData eventData)
        {
            this._status.CurrentScreenPosition = eventData.position;
            this._status.DragStartScreenPosition = eventData.pressPosition;

            element.OnInitializePotentialDrag(this.Status);

            this.EvOnInitializePotentialDrag?.Invoke(element, this.Status);
        }

        private void OnBeginDrag(IDraggable element, PointerEventData eventData)
        {
            // A begin that arrives while a drag is active cancels the current drag and is itself
            // ignored, so neither drag continues.
            if(this._status.CurrentOnDragging == true)
            {
                this.CancelDrag();
                return;
            }

            this._pointerId = eventData.pointerId;

            this._status.CurrentOnDragging = true;
            // Previous is seeded with the press position, so the first drag step's movement is
            // measured from where the pointer went down.
            this._status.PreviousScreenPosition = eventData.pressPosition;
            this._status.CurrentScreenPosition = eventData.position;
            this._status.DragStartScreenPosition = eventData.pressPosition;
            this._status.DraggingElement = element;
            this._status.DraggingElementStartWorldPosition = element.ElementTransform.position;
            // Hover from before the drag is cleared, so only a target entered during this drag can
            // receive the drop.
            this._status.HoverElement = null;

            element.OnBeginDrag(this.Status, out this._status.DraggingAvatar);

            this.EvOnBeginDrag?.Invoke(this.Status);
        }

        private void OnDrag(IDraggable element, PointerEventData eventData)
        {
            if(this._status.CurrentOnDragging == true && this._pointerId == eventData.pointerId)
            {
                // Shifting current into previous lets handlers compute each step's movement as
                // current minus previous.
                this._status.PreviousScreenPosition = this._status.CurrentScreenPosition;
                this._status.CurrentScreenPosition = eventData.position;

                element.OnDrag(this.Status);

                this.EvOnDrag?.Invoke(this.Status);
            }
        }

        private void OnEndDrag(IDraggable element, PointerEventData eventData)
        {
            if (this._status.CurrentOnDragging == true && this._pointerId == eventData.pointerId)
            {
                this._status.CurrentOnDragging = false;

                // Whether this counts as a drop depends only on HoverElement: a registered target
                // that was entered and not yet exited.
                if (this._status.HoverElement != null)
                {
                    element.OnEndDragWithDrop(this.Status);

                    this.EvOnEndDragWithDrop?.Invoke(this.Status);
                }
                else
                {
                    element.OnEndDrag(this.Status);

                    this.EvOnEndDrag?.Invoke(this.Status);
                }
            }
        }

        /// <summary>
        /// With _enableHoverEventWhenNotDragging set, hover tracking and its events also run when
        /// no drag is in progress.
        /// </summary>
        private void OnPointerEnter(IDropTo element, PointerEventData eventData)
        {
            if (this._status.CurrentOnDragging == true || this._enableHoverEventWhenNotDragging == true)
            {
                this._status.HoverElement = element;

                element.OnDraggingHoverEnter(this.Status);

                this.EvOnDraggingHoverEnter?.Invoke(element, this.Status);
            }
        }

        private void OnPointerExit(IDropTo element, PointerEventData eventData)
        {
            if (this._status.CurrentOnDragging == true || this._enableHoverEventWhenNotDragging == true)
            {
                // Exit clears the hover only when it comes from the current target; for example,
                // entering B before A's exit arrives leaves B as the hover element.
                if (this._status.HoverElement == element)
                {
                    this._status.HoverElement = null;
                }

                // The exit callback and event still fire for a target that was not the current
                // hover.
                element.OnDraggingHoverExit(this.Status);

                this.EvOnDraggingHoverExit?.Invoke(element, this.Status);
            }
        }

        /// <summary>
        /// ドラッグ状態を破棄する。ドラッグ中に無効になった場合に呼び出す。
        /// </summary>
        public void CancelDrag()
        {
            // Listeners receive EvOnCancelDrag before the element's own OnCancelDrag callback.
            if(this._status.CurrentOnDragging == true && this._status.DraggingElement != null)
            {
                this.EvOnCancelDrag?.Invoke(this.Status);

                this._status.DraggingElement.OnCancelDrag(this.Status);
            }


            // A hovered target receives a hover exit before the reference is cleared, even when no
            // drag was active.
            if(this._status.HoverElement != null)
            {
                this._status.HoverElement.OnDraggingHoverExit(this.Status);
                this.EvOnDraggingHoverExit?.Invoke(this._status.HoverElement, this.Status);
                this._status.HoverElement = null;
            }

            this._status.CurrentOnDragging = false;
            this._status.DraggingElement = null;
        }

        #endregion

        private void OnDisable()
        {
            this.CancelDrag();
        }

        private void Update()
        {
            if (this._status.CurrentOnDragging == true)
            {
                // Mouse button 1 is the right button in Unity's Input API; the check fires only in
                // the frame the button goes down.
                if(this._cancelWhenMouseRightClick == true && Input.GetMouseButtonDown(1))
                {
                    this.CancelDrag();
                }

                // If both checks fire in one frame, the second CancelDrag finds nothing left to
                // cancel.
                if(this._cancelWhenMultipleTouch == true && Input.touchCount > 1)
                {
                    this.CancelDrag();
                }
            }
        }

        /// <summary>
        /// 対象のプレハブをドラッグ中の見た目にする
        /// </summary>
        /// <param name="prefab">見た目となるゲームオブジェクト</param>
        /// <param name="parent">ドラッグ中に見た目が表示されるところ</param>
        /// <returns></returns>
        public static GameObject MakeDragObject(GameObject prefab, Transform parent = null)
        {
            // The clone goes under the given parent, or under the prefab's own parent when none is
            // given, and copies the prefab's local scale and position so it appears on top of the
            // original.
            var dragObject = Instantiate(prefab);
            parent = parent == null ? prefab.transform.parent : parent;

            dragObject.transform.SetParent(parent);
            dragObject.transform.localScale = prefab.transform.localScale;
            dragObject.transform.localPosition = prefab.transform.localPosition;

            // Turning off raycastTarget on every active child Image keeps the clone from catching
            // pointer raycasts, so drop targets beneath it still get enter and exit events.
            foreach (var image in dragObject.transform.GetComponentsInChildren<UnityEngine.UI.Image>())
            {
                image.raycastTarget = false;
            }

            return dragObject;
        }
    }
}
