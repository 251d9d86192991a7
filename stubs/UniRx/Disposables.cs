// Replacement for UniRx's disposables (CompositeDisposable, SingleAssignmentDisposable, BooleanDisposable, Disposable),
// handed on to System.Reactive's.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UniRx
{
    public sealed class CompositeDisposable : ICollection<IDisposable>, IDisposable
    {
        readonly System.Reactive.Disposables.CompositeDisposable inner = new System.Reactive.Disposables.CompositeDisposable();

        public CompositeDisposable() { }

        public int Count => inner.Count;
        public bool IsReadOnly => false;

        public void Add(IDisposable item) => inner.Add(item);
        public bool Remove(IDisposable item) => inner.Remove(item);
        /// <summary>Disposes every item held and empties the set; it stays usable.</summary>
        public void Clear() => inner.Clear();
        public bool Contains(IDisposable item) => inner.Contains(item);
        public void CopyTo(IDisposable[] array, int arrayIndex) => inner.CopyTo(array, arrayIndex);
        public void Dispose() => inner.Dispose();
        public IEnumerator<IDisposable> GetEnumerator() => inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// This stub keeps only Dispose; UniRx's SingleAssignmentDisposable also has a set-once
    /// Disposable property and IsDisposed, neither offered here.
    /// </summary>
    public sealed class SingleAssignmentDisposable : IDisposable
    {
        readonly System.Reactive.Disposables.SingleAssignmentDisposable inner = new System.Reactive.Disposables.SingleAssignmentDisposable();

        public void Dispose() => inner.Dispose();
    }

    public sealed class BooleanDisposable : IDisposable
    {
        readonly System.Reactive.Disposables.BooleanDisposable inner = new System.Reactive.Disposables.BooleanDisposable();

        public bool IsDisposed => inner.IsDisposed;
        public void Dispose() => inner.Dispose();
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = System.Reactive.Disposables.Disposable.Empty;
        public static IDisposable Create(Action disposeAction) => System.Reactive.Disposables.Disposable.Create(disposeAction);
    }

    public static partial class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable
        {
            // UniRx's AddTo throws ArgumentNullException for a null disposable or container; this
            // stub checks neither.
            container.Add(disposable);
            return disposable;
        }
    }
}
