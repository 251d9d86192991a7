/*
 * Marks a UI element as a drop target. Raw pointer enter and exit are passed to whoever set the
 * IDropTo callback slots; those fire even when nothing is being dragged. Hover enter and exit come
 * separately, through the IDropTo calls. Each fires its Inspector-assigned UnityEvent and then the
 * matching virtual hook for subclasses.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Gemini
{
    //ドロップを受ける
    public class DropTo : MonoBehaviour , IDropTo , IPointerEnterHandler,  IPointerExitHandler
    {
        Transform IDropTo.ElementTransform => transform;
        System.Action<IDropTo, PointerEventData> IDropTo.PointerEventOnPointerEnter { get; set; }
        System.Action<IDropTo, PointerEventData> IDropTo.PointerEventOnPointerExit { get; set; }

        /// <summary>
        /// Configured in the Inspector and may have no listeners; invoking an empty UnityEvent does
        /// nothing.
        /// </summary>
        [SerializeField] UnityEvent _onEnterDraggingHover; //ドロップするアイテムがslotの上に来た際に実行が走るイベント
        [SerializeField] UnityEvent _onExitDraggingHover; //ドロップするアイテムがslotの上から離れた際に実行が走るイベント

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            ((IDropTo)this).PointerEventOnPointerEnter?.Invoke(this, eventData);
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            ((IDropTo)this).PointerEventOnPointerExit?.Invoke(this, eventData);
        }





        /// <summary>
        /// Draggingのカーソルがホバー状態をとった際の処理
        /// </summary>
        void IDropTo.OnDraggingHoverEnter(DraggingStatus eventData)
        {
            // The Inspector event runs before the subclass hook, so hook code sees any changes the
            // listeners made.
            if (_onEnterDraggingHover is not null)
            {
                _onEnterDraggingHover.Invoke();
            }
            OnDraggingHoverEnter(eventData);
        }
        protected virtual void OnDraggingHoverEnter(DraggingStatus eventData) { }//オーバーライド用


        /// <summary>
        /// ドロップカーソルがホバー離れをしてノーマル状態に戻った際の処理
        /// </summary>
        void IDropTo.OnDraggingHoverExit(DraggingStatus eventData)
        {
            // The order matches hover enter: UnityEvent first, then the hook.
            if (_onExitDraggingHover is not null)
            {
                _onExitDraggingHover.Invoke();
            }
            OnDraggingHoverExit(eventData);
        }
        protected virtual void OnDraggingHoverExit(DraggingStatus eventData){ }//オーバーライド用




    }

}
