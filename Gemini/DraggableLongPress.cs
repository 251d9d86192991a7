/*
 * Starts a drag only after the pointer has been held down for a set time. OnPointerDown arms a
 * timer, and Update counts it up; past the threshold, Update fires the begin-drag slot once, using
 * the press event. After that, drag steps go to the drag slot, and pointer-up fires the end slot.
 * Ordinary drag events that arrive before the long press are forwarded to the nearest ancestor
 * drag handler, so the parent keeps that gesture. The avatar is cached in _avatarInstance and
 * reused until it is destroyed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Gemini
{
    /// <summary>
    /// 長押し時に反応するドラッグ呼び出し用クラス
    /// _down状態でPostionのDragが呼び出されても、IDragHandlerインターフェイスの方を呼び出すので作り直し
    /// </summary>
    public class DraggableLongPress : AbstractDraggable, IPointerDownHandler, IPointerUpHandler, IDragHandler, IBeginDragHandler ,IEndDragHandler
    {
        /// <summary>
        /// _down means pressed and still timing; _isDraggingThis means the long press has fired and
        /// drag events belong to this element.
        /// </summary>
        private bool _down;
        private bool _isDraggingThis;
        private float _secondsSinceDown = 0f;
        /// <summary>
        /// Kept so begin drag reports the data of the original press rather than a later event.
        /// </summary>
        private PointerEventData _pressDownEventData;

        /// <summary>
        /// ドラッグアバター
        /// </summary>
        private GameObject _avatarInstance;

        /// <summary>
        /// クリック
        /// </summary>
        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            _pressDownEventData = eventData;
            _secondsSinceDown = 0f;
            _down = true;
        }

        /// <summary>
        /// 離す
        /// </summary>
        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            // End is signalled only when a long-press drag actually began; a short tap just clears
            // both flags.
            if (_isDraggingThis)
            {
                ((IDraggable)this).PointerEventOnEndDrag?.Invoke(this, eventData);
            }

            _isDraggingThis = false;
            _down = false;
        }

        /// <summary>
        /// 長押し
        /// </summary>
        private void Update()
        {
            if (_down)
            {
                _secondsSinceDown += Time.deltaTime;

                // The comparison is strict: with 0.25 s frames the sum reaches 1.0 on the fourth
                // frame, but begin fires on the fifth, at 1.25.
                if (_longPressSeconds < _secondsSinceDown)
                {
                    // This guard makes begin fire once per press even though Update keeps running
                    // while the pointer is held.
                    if(!_isDraggingThis)
                    {
                        _isDraggingThis = true;
                        ((IDraggable)this).PointerEventOnBeginDrag?.Invoke(this, _pressDownEventData);
                    }
                }
            }

        }

        /// <summary>
        /// Threshold in seconds; there is no setter, so it stays at 1.0.
        /// </summary>
        private float _longPressSeconds = 1.0f;


        //*****************************************
        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            if (!_isDraggingThis)
            {
                // When a normal drag starts first, timing stops so the long press can no longer
                // fire for this press.
                _down = false;
                OnBeginMovable(eventData, ExecuteEvents.beginDragHandler);
            }
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            // Once the long press has fired, drag steps are reported to this element's listeners;
            // otherwise they are forwarded upward.
            if (_isDraggingThis)
            {
                ((IDraggable)this).PointerEventOnDrag?.Invoke(this, eventData);
                return;
            }
            
            OnBeginMovable(eventData, ExecuteEvents.dragHandler);
        }

        void IEndDragHandler.OnEndDrag(PointerEventData eventData)
        {
            // A long-press drag ends through pointer-up instead, so only forwarded drags pass the
            // end event upward.
            if (!_isDraggingThis)
            {
                OnBeginMovable(eventData, ExecuteEvents.endDragHandler);
            }
        }

        public GameObject AvatarInstance => _avatarInstance;


        /// <summary>
        /// 親のドラッグハンドラーへイベントを渡す
        /// </summary>
        /// <param name="eventData"></param>
        /// <param name="handler"></param>
        private void OnBeginMovable<T>(PointerEventData eventData, ExecuteEvents.EventFunction<T> handler) where T : IEventSystemHandler
        {
            // Disabled behaviours are skipped by the handler lookup, so switching this one off
            // makes GetEventHandler find an ancestor's IDragHandler; it is re-enabled right after.
            enabled = false;
            var eventGameObject = ExecuteEvents.GetEventHandler<IDragHandler>(gameObject);
            // If the lookup still lands on this object, for example through another enabled drag
            // handler on it, nothing is forwarded.
            if (eventGameObject != gameObject)
            {
                // The EventSystem sends later drag events to pointerDrag, so after this the
                // ancestor receives the rest of the gesture directly.
                eventData.pointerDrag = eventGameObject;
                ExecuteEvents.Execute(eventData.pointerDrag, eventData, handler);
            }
            enabled = true;
        }


        //**************************
        //AbstractDraggable
        //**************************

        /// <summary>
        /// 継承クラス向けのドラッグ開始前の処理（ドラッグハンドラーから呼ばれる前）
        /// </summary>
        protected override void OnInitializePotentialDrag(DraggingStatus status)
        {
            //ドラッグアバターを持っているかどうか
            if (_avatarInstance == null)
            {
                // The avatar is created before begin drag and placed right away, so it is already
                // at the pointer when the drag starts; the status is updated only when a new one
                // is made.
                _avatarInstance = GetDraggingAvartar();
                status.DraggingAvatar = _avatarInstance;
            }
            
            if(CustomDraggingAvatarFollow != null)
            {
                CustomDraggingAvatarFollow.Invoke(status);
                return;
            }
            OnDraggingAvatarFollow(status);
        }

        /// <summary>
        /// 継承クラス向けのドラッグ開始時の処理（ドラッグハンドラーから呼ばれる）
        /// </summary>
        protected override GameObject GetDraggingAvartar()
        {
            // Unity reports a destroyed object as null, so after the base destroys the avatar at
            // drag end, a new one is created next time.
            if (_avatarInstance == null)
            {
                _avatarInstance = base.GetDraggingAvartar();
            }

            return _avatarInstance;
        }

    }
}
