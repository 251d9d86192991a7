// Replacement for UniRx.Triggers' pointer triggers: components that turn the event system's pointer
// events into observables, added to a UI object on first use.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UniRx.Triggers
{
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
}

// The extensions stand in namespace UniRx, where the game's files find them with `using UniRx;` alone.
namespace UniRx
{
    using UniRx.Triggers;

    public static class ObservablePointerTriggerExtensions
    {
        public static IObservable<PointerEventData> OnPointerClickAsObservable(this UIBehaviour component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<PointerEventData>();
            return ObservableTriggerExtensions.GetOrAdd<ObservablePointerClickTrigger>(component.gameObject).OnPointerClickAsObservable();
        }

        public static IObservable<PointerEventData> OnPointerDownAsObservable(this UIBehaviour component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<PointerEventData>();
            return ObservableTriggerExtensions.GetOrAdd<ObservablePointerDownTrigger>(component.gameObject).OnPointerDownAsObservable();
        }

        public static IObservable<PointerEventData> OnPointerUpAsObservable(this UIBehaviour component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<PointerEventData>();
            return ObservableTriggerExtensions.GetOrAdd<ObservablePointerUpTrigger>(component.gameObject).OnPointerUpAsObservable();
        }

        public static IObservable<PointerEventData> OnPointerEnterAsObservable(this UIBehaviour component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<PointerEventData>();
            return ObservableTriggerExtensions.GetOrAdd<ObservablePointerEnterTrigger>(component.gameObject).OnPointerEnterAsObservable();
        }

        public static IObservable<PointerEventData> OnPointerExitAsObservable(this UIBehaviour component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<PointerEventData>();
            return ObservableTriggerExtensions.GetOrAdd<ObservablePointerExitTrigger>(component.gameObject).OnPointerExitAsObservable();
        }

        public static IObservable<PointerEventData> OnEndDragAsObservable(this UIBehaviour component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<PointerEventData>();
            return ObservableTriggerExtensions.GetOrAdd<ObservableEndDragTrigger>(component.gameObject).OnEndDragAsObservable();
        }
    }
}
