/*
 * Implements the element side of a drag-and-drop contract. Each IDraggable entry point first fires
 * the matching public Ev callback, then the protected virtual hook for subclasses, and only then
 * deals with the drag avatar. The avatar is obtained on begin drag, from a custom factory or a
 * prefab instance. On every drag step it is moved to the pointer, unless a custom follow callback
 * is set. It is destroyed on end, drop or cancel whenever the status still holds one. The four
 * PointerEvent slots are explicit interface properties set from outside, which subclasses invoke
 * to hand raw pointer events onward.
 */
using GeServerAgent.Utility;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Gemini
{

    //ドラッグ＆ドロップのオブジェクトの挙動全般
    //子クラス　DraggableLongPress
    public class AbstractDraggable : MonoBehaviour, IDraggable
    {
        Transform IDraggable.ElementTransform => transform;
        /// <summary>
        /// Nothing in this class reads these slots; DraggableLongPress invokes them to report its
        /// own begin, drag and end.
        /// </summary>
        System.Action<IDraggable, PointerEventData> IDraggable.PointerEventOnInitializePotentialDrag { get; set; }
        System.Action<IDraggable, PointerEventData> IDraggable.PointerEventOnBeginDrag { get; set; }
        System.Action<IDraggable, PointerEventData> IDraggable.PointerEventOnDrag { get; set; }
        System.Action<IDraggable, PointerEventData> IDraggable.PointerEventOnEndDrag { get; set; }

        [SerializeField] protected GameObject _draggingAvatarPrefab;       //ドラッグ時に表示する外見
        /// <summary>
        /// When set, it fully replaces prefab instantiation and receives the prefab field, which
        /// may be null.
        /// </summary>
        public System.Func<GameObject, GameObject> EvCustomGetDraggingAvatar;   //ドラッグ時の自前のアバタ取得方法の差し替え
        /// <summary>
        /// When set, it replaces Destroy, so the callback becomes responsible for disposing of the
        /// avatar.
        /// </summary>
        public System.Action<GameObject> CustomDestroyDraggingAvatar;           //ドラッグアバタ破棄時の自前処理
        /// <summary>
        /// When set, drag steps call it instead of OnDraggingAvatarFollow, and its returned Vector3
        /// is discarded by the callers here.
        /// </summary>
        public System.Func<DraggingStatus, Vector3> CustomDraggingAvatarFollow; //ドラッグアバタのポジショニング移動方法をコールバックで行う仕組み


        /// <summary>
        /// Dragingインターフェイスから呼ばれる分類別処理のコールバック
        /// </summary>
        public System.Action<DraggingStatus> EvOnInitializePotentialDrag;
        public System.Action<DraggingStatus> EvOnBeginDrag;
        public System.Action<DraggingStatus> EvOnDrag;
        public System.Action<DraggingStatus> EvOnEndDrag;
        public System.Action<DraggingStatus> EvOnEndDragWithDrop;
        public System.Action<DraggingStatus> EvOnCancelDrag;


        /// <summary>
        /// ドラッグアバタを生成し、レイキャストの対象から外す
        /// </summary>
        protected virtual GameObject CustomCreateDraggingAvatar()
        {
            // Without a prefab there is no avatar: begin drag then outputs null and the end, drop
            // and cancel paths skip destruction.
            if (_draggingAvatarPrefab == null)
            {
                return null;
            }

            // The avatar is parented under this element, so it stays where this element is until
            // follow code moves it.
            var avatarInstance = Instantiate(_draggingAvatarPrefab, transform);

            var imgs = avatarInstance.GetComponentsInChildren<Graphic>();
            foreach (var img in imgs)
            {
                // The avatar sits under the pointer, so switching off raycasts on every Graphic
                // keeps it from hiding drop targets underneath.
                img.raycastTarget = false;
            }

            return avatarInstance;
        }



        //***********************************************
        //ここからIDraggable
        //***********************************************
        void IDraggable.OnInitializePotentialDrag(DraggingStatus status)
        {
            EvOnInitializePotentialDrag?.Invoke(status);
            OnInitializePotentialDrag(status);
        }
        protected virtual void OnInitializePotentialDrag(DraggingStatus status) { }//オーバーライド用


        void IDraggable.OnBeginDrag(DraggingStatus status, out GameObject draggingAvatar)
        {
            GeLogger.Debug("begin drag " + gameObject.name);

            EvOnBeginDrag?.Invoke(status);
            OnBeginDrag(status);
            // The avatar is fetched after both callbacks, so code in EvOnBeginDrag or OnBeginDrag
            // can still set EvCustomGetDraggingAvatar for this drag.
            draggingAvatar = GetDraggingAvartar();
        }
        protected virtual void OnBeginDrag(DraggingStatus status) { }//オーバーライド用
        //**************************

        protected virtual GameObject GetDraggingAvartar()
        {
            if (EvCustomGetDraggingAvatar != null)
            {
                return EvCustomGetDraggingAvatar(_draggingAvatarPrefab);
            }
            return CustomCreateDraggingAvatar();
        }


        void IDraggable.OnDrag(DraggingStatus status)
        {
            EvOnDrag?.Invoke(status);
            OnDrag(status);
            // Custom and default following exclude each other: the default positioning runs only
            // when no follow callback is set.
            if (CustomDraggingAvatarFollow != null)
            {
                CustomDraggingAvatarFollow.Invoke(status);
                return;
            }
            OnDraggingAvatarFollow(status);
        }
        protected virtual void OnDrag(DraggingStatus status) { }//オーバーライド用
        protected virtual void OnDraggingAvatarFollow(DraggingStatus status)
        {
            //draggingアバターの消失防止
            if ((transform is RectTransform) && (status.DraggingAvatar != null))
            {
                // This requires a Canvas above the element, because its worldCamera is read right
                // away.
                var parentCanvas = GetComponentInParent<Canvas>();
                Vector3 worldPoint;
                // Without a world camera the screen position is used directly as the world
                // position; with one, it is projected through that camera.
                if(parentCanvas.worldCamera == null)
                {
                    worldPoint = status.CurrentScreenPosition;
                }
                else
                {
                    worldPoint = parentCanvas.worldCamera.ScreenToWorldPoint(status.CurrentScreenPosition);
                }

                // Only x and y come from the pointer; z is taken from the canvas so the avatar
                // stays on the canvas plane.
                worldPoint.z = parentCanvas.transform.position.z;
                status.DraggingAvatar.transform.position = worldPoint;
            }
        }

        void IDraggable.OnEndDrag(DraggingStatus status) {
            EvOnEndDrag?.Invoke(status);
            OnEndDrag(status);
            // The avatar is destroyed only after the callback and hook have had a chance to read
            // it from the status.
            if (status.DraggingAvatar != null)
            {
                DestroyDraggingAvartar(status);
            }
        }
        protected virtual void OnEndDrag(DraggingStatus status) { }//オーバーライド用

        void IDraggable.OnEndDragWithDrop(DraggingStatus status)
        {
            EvOnEndDragWithDrop?.Invoke(status);
            OnEndDragWithDrop(status);
            if (status.DraggingAvatar != null)
            {
                DestroyDraggingAvartar(status);
            }
        }
        protected virtual void OnEndDragWithDrop(DraggingStatus status) { }//オーバーライド用

        //ドラッグアバタ破棄
        protected virtual void DestroyDraggingAvartar(DraggingStatus status)
        {
            // The status keeps its DraggingAvatar reference after either path; it is not cleared
            // here.
            if (CustomDestroyDraggingAvatar != null)
            {
                CustomDestroyDraggingAvatar(status.DraggingAvatar);
                return;
            }
            Destroy(status.DraggingAvatar);
        }

        void IDraggable.OnCancelDrag(DraggingStatus status)
        {
            EvOnCancelDrag?.Invoke(status);
            OnCancelDrag(status);
            if (status.DraggingAvatar != null)
            {
                DestroyDraggingAvartar(status);
            }
        }
        protected virtual void OnCancelDrag(DraggingStatus status) { }//オーバーライド用

    }
}
