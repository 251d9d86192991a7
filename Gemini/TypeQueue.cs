/*
 * Holds objects of mixed types in one list kept in insertion order. Callers can count, peek,
 * dequeue or clear by type. A match is any object for which "is T" holds, so subclasses and
 * interface implementers count too, and null entries never match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gemini
{
    //Specalized queue where objects can be removed by type or compared as such.
    public class TypeQueue
    {
        private List<object> objects = new List<object>();

        public int Count<T>()
        {
            return objects.Count(o=>o is T);
        }

        public void Clear()
        {
            objects.Clear();
        }

        public void Clear<T>()
        {
			objects.RemoveAll(o=>o is T);
        }
        public T Peek<T>()       //look at queue without popping it from queue
        {
            // Scans from the front, so the oldest matching item is returned; when nothing matches,
            // the result is default(T).
            for (int i = 0; i < objects.Count; i++)
                if (objects[i] is T)
                    return (T)objects[i];
            return default(T);
        }

        public void Enqueue<T>(T value)
        {
            objects.Add(value);
        }

        public T Dequeue<T>()
        {
            // Removes only the first match and leaves the remaining items in their order.
            for (int i = 0; i < objects.Count; i++)
                if (objects[i] is T)
                {
                    var o = objects[i];
                    objects.RemoveAt(i);
                    return (T)o;
                }
            return default(T);
        }
    }
}
