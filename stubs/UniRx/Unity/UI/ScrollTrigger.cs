// Replacement for UniRx.Triggers' scroll trigger: turns the event system's scroll events into an observable.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UniRx.Triggers
{
    [DisallowMultipleComponent]
    public class ObservableScrollTrigger : ObservableTriggerBase, IScrollHandler
    {
        Subject<PointerEventData> onScroll;
        void IScrollHandler.OnScroll(PointerEventData eventData) => onScroll?.OnNext(eventData);
        public IObservable<PointerEventData> OnScrollAsObservable() => onScroll ?? (onScroll = new Subject<PointerEventData>());
        protected override void RaiseOnCompletedOnDestroy() => onScroll?.OnCompleted();
    }

    public static class ObservableScrollTriggerExtensions
    {
        public static IObservable<PointerEventData> OnScrollAsObservable(this UIBehaviour component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<PointerEventData>();
            return ObservableTriggerExtensions.GetOrAdd<ObservableScrollTrigger>(component.gameObject).OnScrollAsObservable();
        }
    }
}
