/*
 * Keeps a list of values in which every item stores its own current position, so code holding an
 * item from the indexer or enumerator can read where it sits now. Add and each removal keep every
 * stored index equal to the list position: stable removals shift the later items and renumber
 * them, while the unstable single removal moves the last item into the gap and renumbers only that
 * item.
 */
using System;
using System.Collections.Generic;

namespace Gemini
{
    internal class IndexedList<T>: IIndexedList<T>
    {
        private List<IndexedItem> items = new List<IndexedItem>();

        public int Count => items.Count;

        public IIndexedItem<T> this[int i] => items[i];

        public IEnumerator<IIndexedItem<T>> GetEnumerator() {
            foreach(var item in items)
                yield return item;
        }

        public IEnumerable<T> Values {
            get {
                foreach(var item in items)
                    yield return item.value;
            }
        }

        public void Add(T value) => items.Add(new IndexedItem(items.Count, value));

        public void AddRange(IEnumerable<T> collection) {
            foreach(var item in collection)
                Add(item);
        }

        public void RemoveAt(int index) {
            items.RemoveAt(index);
            UpdateIndex(index);
        }

        public void RemoveAll(Predicate<T> pred) {
            items.RemoveAll(i => pred(i.value));
            UpdateIndex(0);
        }

        /// <summary>
        /// Removes in constant time by overwriting the slot with the last item and dropping the
        /// tail; e.g. removing index 1 from [a,b,c] leaves [a,c] with c renumbered to 1. Order is
        /// not preserved.
        /// </summary>
        public void RemoveAtUnstable(int index) {
            if(index != Count-1) {
                items[index] = items[Count-1];
                items[index].index = index;
            }
            items.RemoveAt(Count-1);
        }

        public void RemoveAllUnstable(Predicate<T> pred) {
            for(int i = 0; i < Count;) {
                if(pred(items[i].value))
                    RemoveAt(i);
                else
                    ++i;
            }
        }

        /// <summary>
        /// Renumbers from start to the end; RemoveAll passes 0 because the removed items may have
        /// been anywhere.
        /// </summary>
        private void UpdateIndex(int start) {
            for(int i = start; i < items.Count; ++i)
                items[i].index = i;
        }

        private class IndexedItem: IIndexedItem<T>
        {
            public int index;
            public T value;

            public IndexedItem(int index,T value) {
                this.index = index;
                this.value = value;
            }

            public int Index => index;

            public T Value {
                get => value;
                set => this.value = value;
            }
        }
    }
}
