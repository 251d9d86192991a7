// Replacement for UniRx's ObserveEveryValueChanged: reads a value once a frame and emits it when it
// has changed (and once at first); ends when the Unity object it reads from is destroyed.
using System;
using System.Collections.Generic;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static partial class Observable
    {
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> propertySelector, FrameCountType frameCountType = FrameCountType.Update)
            where TSource : class
        {
            return Rx.Create<TProperty>(observer =>
            {
                var comparer = EqualityComparer<TProperty>.Default;
                var unityObject = source as UnityEngine.Object;
                // A source that is not a Unity object is held strongly here, and the check goes on
                // until the subscription is disposed; UniRx instead holds such a source weakly and
                // completes once it has been collected.
                var isUnityObject = !ReferenceEquals(unityObject, null);
                var cancel = new System.Reactive.Disposables.BooleanDisposable();
                var last = propertySelector(source);
                observer.OnNext(last);
                FrameLoop.Add(frameCountType, () =>
                {
                    if (cancel.IsDisposed) return false;
                    if (isUnityObject && unityObject == null)
                    {
                        observer.OnCompleted();
                        return false;
                    }
                    var current = propertySelector(source);
                    if (!comparer.Equals(last, current))
                    {
                        last = current;
                        observer.OnNext(current);
                    }
                    return true;
                });
                return cancel;
            });
        }
    }
}
