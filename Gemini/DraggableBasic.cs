/*
 * Relays Unity EventSystem drag callbacks for this object to the matching IDraggable pointer
 * events, passing itself as the element, so a DragAndDropSystem that registered it through
 * AddDragable handles them. The explicit interface implementations keep these handlers off the
 * class's public surface.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Gemini
{
    public class DraggableBasic : AbstractDraggable, IDragHandler, IBeginDragHandler, IEndDragHandler, IInitializePotentialDragHandler
    {
        void IInitializePotentialDragHandler.OnInitializePotentialDrag(PointerEventData eventData)
        {
            ((IDraggable)this).PointerEventOnInitializePotentialDrag?.Invoke(this, eventData);
        }

        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            ((IDraggable)this).PointerEventOnBeginDrag?.Invoke(this, eventData);
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            ((IDraggable)this).PointerEventOnDrag?.Invoke(this, eventData);
        }

        void IEndDragHandler.OnEndDrag(PointerEventData eventData)
        {
            ((IDraggable)this).PointerEventOnEndDrag?.Invoke(this, eventData);
        }
    }
}
