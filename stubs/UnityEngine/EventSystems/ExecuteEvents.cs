// Stand-in for Unity's UI package (UnityEngine.EventSystems): plain behaviour, no input device is read.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>Sends an event to the handler components of a GameObject, as the UI's input module does.</summary>
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        private static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if (!(data is T)) throw new System.ArgumentException("Invalid type: " + data.GetType() + " passed to event expecting " + typeof(T));
            return data as T;
        }

        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d));

        private static void GetEventList<T>(GameObject go, IList<IEventSystemHandler> results) where T : IEventSystemHandler
        {
            if (go == null || !go.activeInHierarchy) return;
            foreach (var component in go.GetComponents<Component>())
            {
                if (!(component is T)) continue;
                var behaviour = component as Behaviour;
                if (behaviour == null || behaviour.isActiveAndEnabled) results.Add((IEventSystemHandler)component);
            }
        }

        /// <summary>Calls the function on each enabled handler of type T on the object; true when one handled it.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = new List<IEventSystemHandler>();
            GetEventList<T>(target, handlers);
            foreach (var handler in handlers)
            {
                try
                {
                    functor((T)handler, eventData);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
        {
            var handlers = new List<IEventSystemHandler>();
            GetEventList<T>(go, handlers);
            return handlers.Count != 0;
        }

        /// <summary>The object itself or its nearest parent that has a handler of type T.</summary>
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            }
            return null;
        }
    }
}
