// Replacement for UniRx.Triggers: components that turn Unity's messages and pointer events into
// observables, added to a GameObject on first use.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UniRx.Triggers
{
    /// <summary>Base of the trigger components: tells each subclass to end its streams when destroyed.</summary>
    public abstract class ObservableTriggerBase : MonoBehaviour
    {
        void OnDestroy() => RaiseOnCompletedOnDestroy();

        protected abstract void RaiseOnCompletedOnDestroy();
    }

    /// <summary>Disposes what was added to it when its GameObject is destroyed.</summary>
    [DisallowMultipleComponent]
    public class ObservableDestroyTrigger : MonoBehaviour
    {
        bool calledDestroy;
        CompositeDisposable disposablesOnDestroy;

        void OnDestroy()
        {
            calledDestroy = true;
            disposablesOnDestroy?.Dispose();
        }

        public void AddDisposableOnDestroy(IDisposable disposable)
        {
            if (calledDestroy)
            {
                disposable.Dispose();
                return;
            }
            (disposablesOnDestroy ?? (disposablesOnDestroy = new CompositeDisposable())).Add(disposable);
        }
    }

    [DisallowMultipleComponent]
    public class ObservableUpdateTrigger : ObservableTriggerBase
    {
        Subject<Unit> update;
        void Update() => update?.OnNext(Unit.Default);
        public IObservable<Unit> UpdateAsObservable() => update ?? (update = new Subject<Unit>());
        protected override void RaiseOnCompletedOnDestroy() => update?.OnCompleted();
    }

    [DisallowMultipleComponent]
    public class ObservableLateUpdateTrigger : ObservableTriggerBase
    {
        Subject<Unit> lateUpdate;
        void LateUpdate() => lateUpdate?.OnNext(Unit.Default);
        public IObservable<Unit> LateUpdateAsObservable() => lateUpdate ?? (lateUpdate = new Subject<Unit>());
        protected override void RaiseOnCompletedOnDestroy() => lateUpdate?.OnCompleted();
    }

    [DisallowMultipleComponent]
    public class ObservableEnableTrigger : ObservableTriggerBase
    {
        Subject<Unit> onEnable;
        Subject<Unit> onDisable;
        void OnEnable() => onEnable?.OnNext(Unit.Default);
        void OnDisable() => onDisable?.OnNext(Unit.Default);
        public IObservable<Unit> OnEnableAsObservable() => onEnable ?? (onEnable = new Subject<Unit>());
        public IObservable<Unit> OnDisableAsObservable() => onDisable ?? (onDisable = new Subject<Unit>());

        protected override void RaiseOnCompletedOnDestroy()
        {
            onEnable?.OnCompleted();
            onDisable?.OnCompleted();
        }
    }

    [DisallowMultipleComponent]
    public class ObservablePointerClickTrigger : ObservableTriggerBase, IPointerClickHandler
    {
        Subject<PointerEventData> onPointerClick;
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData) => onPointerClick?.OnNext(eventData);
        public IObservable<PointerEventData> OnPointerClickAsObservable() => onPointerClick ?? (onPointerClick = new Subject<PointerEventData>());
        protected override void RaiseOnCompletedOnDestroy() => onPointerClick?.OnCompleted();
    }

    [DisallowMultipleComponent]
    public class ObservablePointerDownTrigger : ObservableTriggerBase, IPointerDownHandler
    {
        Subject<PointerEventData> onPointerDown;
        void IPointerDownHandler.OnPointerDown(PointerEventData eventData) => onPointerDown?.OnNext(eventData);
        public IObservable<PointerEventData> OnPointerDownAsObservable() => onPointerDown ?? (onPointerDown = new Subject<PointerEventData>());
        protected override void RaiseOnCompletedOnDestroy() => onPointerDown?.OnCompleted();
    }

    [DisallowMultipleComponent]
    public class ObservablePointerUpTrigger : ObservableTriggerBase, IPointerUpHandler
    {
        Subject<PointerEventData> onPointerUp;
        void IPointerUpHandler.OnPointerUp(PointerEventData eventData) => onPointerUp?.OnNext(eventData);
        public IObservable<PointerEventData> OnPointerUpAsObservable() => onPointerUp ?? (onPointerUp = new Subject<PointerEventData>());
        protected override void RaiseOnCompletedOnDestroy() => onPointerUp?.OnCompleted();
    }

    [DisallowMultipleComponent]
    public class ObservablePointerEnterTrigger : ObservableTriggerBase, IPointerEnterHandler
    {
        Subject<PointerEventData> onPointerEnter;
        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData) => onPointerEnter?.OnNext(eventData);
        public IObservable<PointerEventData> OnPointerEnterAsObservable() => onPointerEnter ?? (onPointerEnter = new Subject<PointerEventData>());
        protected override void RaiseOnCompletedOnDestroy() => onPointerEnter?.OnCompleted();
    }

    [DisallowMultipleComponent]
    public class ObservablePointerExitTrigger : ObservableTriggerBase, IPointerExitHandler
    {
        Subject<PointerEventData> onPointerExit;
        void IPointerExitHandler.OnPointerExit(PointerEventData eventData) => onPointerExit?.OnNext(eventData);
        public IObservable<PointerEventData> OnPointerExitAsObservable() => onPointerExit ?? (onPointerExit = new Subject<PointerEventData>());
        protected override void RaiseOnCompletedOnDestroy() => onPointerExit?.OnCompleted();
    }

    [DisallowMultipleComponent]
    public class ObservableEndDragTrigger : ObservableTriggerBase, IEndDragHandler
    {
        Subject<PointerEventData> onEndDrag;
        void IEndDragHandler.OnEndDrag(PointerEventData eventData) => onEndDrag?.OnNext(eventData);
        public IObservable<PointerEventData> OnEndDragAsObservable() => onEndDrag ?? (onEndDrag = new Subject<PointerEventData>());
        protected override void RaiseOnCompletedOnDestroy() => onEndDrag?.OnCompleted();
    }

    [DisallowMultipleComponent]
    public class ObservableScrollTrigger : ObservableTriggerBase, IScrollHandler
    {
        Subject<PointerEventData> onScroll;
        void IScrollHandler.OnScroll(PointerEventData eventData) => onScroll?.OnNext(eventData);
        public IObservable<PointerEventData> OnScrollAsObservable() => onScroll ?? (onScroll = new Subject<PointerEventData>());
        protected override void RaiseOnCompletedOnDestroy() => onScroll?.OnCompleted();
    }

    public static class ObservableTriggerExtensions
    {
        static T GetOrAdd<T>(GameObject gameObject) where T : Component
        {
            var component = gameObject.GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }

        public static IObservable<Unit> UpdateAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<Unit>();
            return GetOrAdd<ObservableUpdateTrigger>(component.gameObject).UpdateAsObservable();
        }

        public static IObservable<Unit> UpdateAsObservable(this GameObject gameObject)
        {
            if (gameObject == null) return Observable.Empty<Unit>();
            return GetOrAdd<ObservableUpdateTrigger>(gameObject).UpdateAsObservable();
        }

        public static IObservable<Unit> LateUpdateAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<Unit>();
            return GetOrAdd<ObservableLateUpdateTrigger>(component.gameObject).LateUpdateAsObservable();
        }

        public static IObservable<Unit> OnEnableAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<Unit>();
            return GetOrAdd<ObservableEnableTrigger>(component.gameObject).OnEnableAsObservable();
        }

        public static IObservable<Unit> OnDisableAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<Unit>();
            return GetOrAdd<ObservableEnableTrigger>(component.gameObject).OnDisableAsObservable();
        }

        public static IObservable<PointerEventData> OnPointerClickAsObservable(this UIBehaviour component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<PointerEventData>();
            return GetOrAdd<ObservablePointerClickTrigger>(component.gameObject).OnPointerClickAsObservable();
        }

        public static IObservable<PointerEventData> OnPointerDownAsObservable(this UIBehaviour component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<PointerEventData>();
            return GetOrAdd<ObservablePointerDownTrigger>(component.gameObject).OnPointerDownAsObservable();
        }

        public static IObservable<PointerEventData> OnPointerUpAsObservable(this UIBehaviour component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<PointerEventData>();
            return GetOrAdd<ObservablePointerUpTrigger>(component.gameObject).OnPointerUpAsObservable();
        }

        public static IObservable<PointerEventData> OnPointerEnterAsObservable(this UIBehaviour component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<PointerEventData>();
            return GetOrAdd<ObservablePointerEnterTrigger>(component.gameObject).OnPointerEnterAsObservable();
        }

        public static IObservable<PointerEventData> OnPointerExitAsObservable(this UIBehaviour component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<PointerEventData>();
            return GetOrAdd<ObservablePointerExitTrigger>(component.gameObject).OnPointerExitAsObservable();
        }

        public static IObservable<PointerEventData> OnEndDragAsObservable(this UIBehaviour component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<PointerEventData>();
            return GetOrAdd<ObservableEndDragTrigger>(component.gameObject).OnEndDragAsObservable();
        }

        public static IObservable<PointerEventData> OnScrollAsObservable(this UIBehaviour component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<PointerEventData>();
            return GetOrAdd<ObservableScrollTrigger>(component.gameObject).OnScrollAsObservable();
        }
    }
}
