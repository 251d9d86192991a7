/*
 * Claims a drag only when it starts mostly sideways; otherwise it hands the drag to the nearest
 * other IDragHandler up the hierarchy. The decision is made once in OnBeginDrag and stored in
 * _isDraggingThis. Later drag and end events either go to the IDraggable pointer events or are
 * forwarded the same way.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Gemini
{
    /// <summary>
    /// 横にドラッグした場合反応するクラス
    /// </summary>
    public class DraggableHorizontalDrag : AbstractDraggable, IDragHandler, IBeginDragHandler, IEndDragHandler, IInitializePotentialDragHandler
    {
        private bool _isDraggingThis;

        void IInitializePotentialDragHandler.OnInitializePotentialDrag(PointerEventData eventData)
        {
            ((IDraggable)this).PointerEventOnInitializePotentialDrag?.Invoke(this, eventData);
        }

        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            // Compares the first movement delta: (5, 2) claims the drag, while (2, 5) or an exact
            // tie such as (3, 3) goes to the parent.
            if( Mathf.Abs( eventData.delta.x ) > Mathf.Abs( eventData.delta.y ) )
            {
                this._isDraggingThis = true;
                ((IDraggable)this).PointerEventOnBeginDrag?.Invoke( this, eventData );
                return;
            }

            // ドラッグしている対象が自分じゃない場合は、親にドラッグ処理を渡す

            this._isDraggingThis = false;

            // 通常ドラッグ処理用のgameobjectを取得するために無効化
            enabled = false;

            // 自分の親でドラッグ/ドロップを実装してたら、親のドラッグ処理用のgameobjectを取得する
            GameObject currentEventHandler = ExecuteEvents.GetEventHandler<IDragHandler>(gameObject);
            // GetEventHandler skips disabled components, so with this one disabled it finds the
            // next IDragHandler on this object or an ancestor; if that is another component on
            // this same GameObject, nothing is forwarded.
            if (currentEventHandler != gameObject)
            {
                // Replacing pointerDrag makes the EventSystem send the rest of this pointer's drag
                // and end events to the parent.
                eventData.pointerDrag = currentEventHandler;

                // 親オブジェクトにドラッグを渡す
                ExecuteEvents.Execute<IBeginDragHandler>(eventData.pointerDrag, eventData, ExecuteEvents.beginDragHandler);
            }

            // Re-enabled whether or not a parent was found, so this element keeps receiving new
            // drags.
            enabled = true;
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            if(this._isDraggingThis == true)
            {
                ((IDraggable)this).PointerEventOnDrag?.Invoke(this, eventData);
                return;
            }
            // ドラッグしている対象が自分じゃない場合は、親にドラッグ処理を渡す
            enabled = false;

            // Same handoff as in OnBeginDrag, for drag events that still reach this component.
            GameObject currentEventHandler = ExecuteEvents.GetEventHandler<IDragHandler>(gameObject);
            if (currentEventHandler != gameObject)
            {
                eventData.pointerDrag = currentEventHandler;

                // 親オブジェクトにドラッグを渡す
                ExecuteEvents.Execute<IDragHandler>(eventData.pointerDrag, eventData, ExecuteEvents.dragHandler);
            }

            enabled = true;
        }

        void IEndDragHandler.OnEndDrag(PointerEventData eventData)
        {
            if(this._isDraggingThis == true)
            {
                ((IDraggable)this).PointerEventOnEndDrag?.Invoke(this, eventData);
                return;
            }

            // ドラッグしている対象が自分じゃない場合は、親にドラッグ処理を渡す
            enabled = false;

            // Same lookup, this time forwarding the end event.
            GameObject currentEventHandler = ExecuteEvents.GetEventHandler<IDragHandler>(gameObject);
            if (currentEventHandler != gameObject)
            {
                eventData.pointerDrag = currentEventHandler;

                // 親オブジェクトにドラッグを渡す
                ExecuteEvents.Execute<IEndDragHandler>(eventData.pointerDrag, eventData, ExecuteEvents.endDragHandler);
            }

            enabled = true;
        }
    }
}
