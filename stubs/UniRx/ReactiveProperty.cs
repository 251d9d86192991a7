// Replacement for UniRx's ReactiveProperty: a value that tells its subscribers of each change
// (an equal value set again is dropped) and hands the current value to each new subscriber.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public interface IReadOnlyReactiveProperty<T> : IObservable<T>
    {
        T Value { get; }
        bool HasValue { get; }
    }

    [Serializable]
    public class ReactiveProperty<T> : IReadOnlyReactiveProperty<T>, IDisposable
    {
        /// <summary>
        /// Without [SerializeField] Unity does not save or show this value here; UniRx marks it so
        /// inspectors can edit it.
        /// </summary>
        T value;
        readonly System.Reactive.Subjects.Subject<T> publisher = new System.Reactive.Subjects.Subject<T>();
        bool isDisposed;

        public ReactiveProperty() : this(default(T)) { }

        public ReactiveProperty(T initialValue)
        {
            value = initialValue;
        }

        protected virtual IEqualityComparer<T> EqualityComparer => EqualityComparer<T>.Default;

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer.Equals(this.value, value)) return;
                SetValueAndForceNotify(value);
            }
        }

        public bool HasValue => true;

        public void SetValueAndForceNotify(T value)
        {
            this.value = value;
            if (!isDisposed) publisher.OnNext(value);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (isDisposed)
            {
                observer.OnCompleted();
                return Disposable.Empty;
            }
            var subscription = publisher.Subscribe(observer);
            observer.OnNext(value);
            return subscription;
        }

        public void Dispose()
        {
            if (isDisposed) return;
            isDisposed = true;
            publisher.OnCompleted();
            publisher.Dispose();
        }

        public override string ToString() => value == null ? "(null)" : value.ToString();
    }

    /// <summary>Follows a source and keeps its latest value; hands that value to each new subscriber.</summary>
    public class ReadOnlyReactiveProperty<T> : IReadOnlyReactiveProperty<T>, IDisposable
    {
        readonly ReactiveProperty<T> inner = new ReactiveProperty<T>();
        readonly IDisposable sourceSubscription;
        bool hasValue;

        public ReadOnlyReactiveProperty(IObservable<T> source)
        {
            sourceSubscription = source.Subscribe(x => { hasValue = true; inner.Value = x; }, inner.Dispose);
        }

        public T Value => inner.Value;
        public bool HasValue => hasValue;

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return hasValue ? inner.Subscribe(observer) : Observable.Skip(inner, 1).Subscribe(observer);
        }

        public void Dispose()
        {
            sourceSubscription.Dispose();
            inner.Dispose();
        }
    }

    [Serializable]
    public class IntReactiveProperty : ReactiveProperty<int>
    {
        public IntReactiveProperty() { }
        public IntReactiveProperty(int initialValue) : base(initialValue) { }
    }

    public static class ReactivePropertyExtensions
    {
        public static ReadOnlyReactiveProperty<T> ToReadOnlyReactiveProperty<T>(this IObservable<T> source)
        {
            return new ReadOnlyReactiveProperty<T>(source);
        }

        /// <summary>Leaves out the current value that a property hands to a new subscriber.</summary>
        public static IObservable<T> SkipLatestValueOnSubscribe<T>(this IReadOnlyReactiveProperty<T> source)
        {
            return source.HasValue ? Observable.Skip(source, 1) : source;
        }
    }
}
