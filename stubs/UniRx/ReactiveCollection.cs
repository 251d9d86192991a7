// Replacement for UniRx's ReactiveCollection and ReactiveDictionary: collections that tell their
// subscribers of each add, remove, reset and change of count.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UniRx
{
    public struct CollectionAddEvent<T>
    {
        public int Index { get; }
        public T Value { get; }
        public CollectionAddEvent(int index, T value) { Index = index; Value = value; }
        public override string ToString() => $"Index:{Index} Value:{Value}";
    }

    public struct CollectionRemoveEvent<T>
    {
        public int Index { get; }
        public T Value { get; }
        public CollectionRemoveEvent(int index, T value) { Index = index; Value = value; }
        public override string ToString() => $"Index:{Index} Value:{Value}";
    }

    public interface IReadOnlyReactiveCollection<T> : IEnumerable<T>
    {
        IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false);
    }

    [Serializable]
    public class ReactiveCollection<T> : Collection<T>, IReadOnlyReactiveCollection<T>
    {
        readonly Subject<CollectionAddEvent<T>> onAdd = new Subject<CollectionAddEvent<T>>();
        readonly Subject<CollectionRemoveEvent<T>> onRemove = new Subject<CollectionRemoveEvent<T>>();
        readonly Subject<Unit> onReset = new Subject<Unit>();
        readonly Subject<int> onCountChanged = new Subject<int>();

        public ReactiveCollection() { }
        public ReactiveCollection(IEnumerable<T> collection) { foreach (var item in collection) Items.Add(item); }

        protected override void ClearItems()
        {
            var before = Count;
            base.ClearItems();
            onReset.OnNext(Unit.Default);
            if (before > 0) onCountChanged.OnNext(Count);
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            onAdd.OnNext(new CollectionAddEvent<T>(index, item));
            onCountChanged.OnNext(Count);
        }

        protected override void RemoveItem(int index)
        {
            var old = this[index];
            base.RemoveItem(index);
            onRemove.OnNext(new CollectionRemoveEvent<T>(index, old));
            onCountChanged.OnNext(Count);
        }

        /// <summary>
        /// Only add, remove, reset and count changes are reported. Replacing an item through the
        /// indexer (SetItem) raises no event here, whereas UniRx's ReactiveCollection reports a
        /// replacement through ObserveReplace and also offers Move with ObserveMove.
        /// </summary>
        public IObservable<CollectionAddEvent<T>> ObserveAdd() => onAdd;
        public IObservable<CollectionRemoveEvent<T>> ObserveRemove() => onRemove;
        public IObservable<Unit> ObserveReset() => onReset;

        public IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false)
        {
            return notifyCurrentCount ? System.Reactive.Linq.Observable.Defer(() => onCountChanged.StartWith(Count)) : onCountChanged;
        }
    }

    public struct DictionaryAddEvent<TKey, TValue>
    {
        public TKey Key { get; }
        public TValue Value { get; }
        public DictionaryAddEvent(TKey key, TValue value) { Key = key; Value = value; }
    }

    [Serializable]
    public class ReactiveDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        readonly Subject<DictionaryAddEvent<TKey, TValue>> onAdd = new Subject<DictionaryAddEvent<TKey, TValue>>();
        readonly Subject<int> onCountChanged = new Subject<int>();

        public new TValue this[TKey key]
        {
            get => base[key];
            set
            {
                if (ContainsKey(key)) base[key] = value;
                else Add(key, value);
            }
        }

        public new void Add(TKey key, TValue value)
        {
            base.Add(key, value);
            onAdd.OnNext(new DictionaryAddEvent<TKey, TValue>(key, value));
            onCountChanged.OnNext(Count);
        }

        /// <summary>
        /// Only the new count is reported here. UniRx's ReactiveDictionary also reports the removed
        /// pair through ObserveRemove. Its Clear and its replacement of an existing key's value
        /// raise events, while Clear and the indexer here raise none.
        /// </summary>
        public new bool Remove(TKey key)
        {
            if (!base.Remove(key)) return false;
            onCountChanged.OnNext(Count);
            return true;
        }

        public IObservable<DictionaryAddEvent<TKey, TValue>> ObserveAdd() => onAdd;
        public IObservable<int> ObserveCountChanged() => onCountChanged;

    }

    public static class ReactiveCollectionExtensions
    {
        public static ReactiveCollection<T> ToReactiveCollection<T>(this IEnumerable<T> source) => new ReactiveCollection<T>(source);
    }
}
