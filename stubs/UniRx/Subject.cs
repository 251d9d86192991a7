// Replacement for UniRx's Subject<T>: a hot signal, handed on to System.Reactive's Subject.
using System;

namespace UniRx
{
    public sealed class Subject<T> : IObservable<T>, IObserver<T>, IDisposable
    {
        readonly System.Reactive.Subjects.Subject<T> inner = new System.Reactive.Subjects.Subject<T>();

        public void OnNext(T value) => inner.OnNext(value);
        public void OnError(Exception error) => inner.OnError(error);
        public void OnCompleted() => inner.OnCompleted();
        public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
        public void Dispose() => inner.Dispose();
    }
}
