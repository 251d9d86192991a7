/*
 * Keeps a set of distinct comparable values as a Unity-serialized list. Has, Add and Remove locate
 * the value with the same FindLowerBound call and a CompareTo-based less-than, then treat an equal
 * element at that index as present. Add inserts only when none is there, which keeps duplicates
 * out.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using UnityEngine;

namespace Gemini
{
    [System.Serializable]
    public class SerializableSet<T> where T : System.IComparable
    {
        [SerializeField]
        private List<T> values = new List<T>();
        public ReadOnlyCollection<T> Values => values.AsReadOnly();

        public bool Has(T value)
        {
            int value_i = values.FindLowerBound(value, (x, y) => x.CompareTo(y) < 0);
            // An index equal to Count has no element to compare, so the value counts as absent.
            return value_i >= 0 && value_i < values.Count ? values[value_i].CompareTo(value) == 0 : false;
        }
        
        public void Add(T value)
        {
            int value_i = values.FindLowerBound(value, (x, y) => x.CompareTo(y) < 0);
            if (value_i >= 0 && value_i < values.Count && values[value_i].CompareTo(value) == 0)
            {
                return;
            }
            values.Insert(value_i, value);
        }
        
        public void Remove(T value)
        {
            int value_i = values.FindLowerBound(value, (x, y) => x.CompareTo(y) < 0);
            if (value_i >= 0 && value_i < values.Count && values[value_i].CompareTo(value) == 0)
            {
                values.RemoveAt(value_i);
            }
        }

        public void Clear()
        {
            values.Clear();
        }
    }
}
