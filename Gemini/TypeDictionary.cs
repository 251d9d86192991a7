/*
 * Keeps one inner dictionary per requested type T, so one key can map to different values under
 * different types. Keys are scoped by the generic argument used in the call, not by the stored
 * value's runtime type. Every typed call goes through FindDictionary. It creates and stores an
 * empty inner dictionary the first time a type is requested, so even lookups, counts and Clear<T>
 * add an entry to the outer map.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gemini
{
	//Specialized dictionary that uses keys only within the scope of a given object type.
	public class TypeDictionary<Key, ValueBase>
	{
		#region Data
		private Dictionary<Type, Dictionary<Key, ValueBase>> dict = new Dictionary<Type, Dictionary<Key, ValueBase>>();
		#endregion
		
		#region Implementation
		private Dictionary<Key, ValueBase> FindDictionary<T>() where T : class, ValueBase
		{
			Dictionary<Key, ValueBase> map;
			Type t = typeof(T);
			if(!dict.TryGetValue(t, out map))
			{
				map = new Dictionary<Key, ValueBase>();
				dict[t] = map;
			}
			return map;
		}
		#endregion
		
		/// <summary>
		/// Drops every type scope, including any created only by earlier lookups.
		/// </summary>
		public void Clear()								// clears all dictionaries
		{
			dict.Clear();
		}

		public void Clear<T>() where T : class, ValueBase
		{
			FindDictionary<T>().Clear();				// clears dictionary for T
		}

		public int Count()
		{
			return dict.Sum((KeyValuePair<Type, Dictionary<Key, ValueBase>> d) => { return d.Value.Count; });		// total count
		}

		public int Count<T>() where T : class, ValueBase
		{
			return FindDictionary<T>().Count;			// for type T
		}
		
		/// <summary>
		/// Walks the values of every type scope. Because it returns IEnumerator rather than
		/// IEnumerable, it cannot be used directly in foreach.
		/// </summary>
		public IEnumerator<ValueBase> Values()
		{
			foreach(Dictionary<Key, ValueBase> dictValues in dict.Values)
				foreach(ValueBase value in dictValues.Values)
					yield return value;
		}

		public IEnumerable<Key> Keys<T>() where T : class, ValueBase
		{
			return FindDictionary<T>().Keys;
		}
		
		public IEnumerable<T> Values<T>() where T : class, ValueBase
		{
			return FindDictionary<T>().Values.Select(v => v as T);
		}
		
		// add
		public void Add<T>(Key key, T value) where T : class, ValueBase
		{
			Dictionary<Key, ValueBase> map = FindDictionary<T>();
			// An existing key is left untouched; Add never overwrites a value.
			if(map != null && !map.ContainsKey(key))
				map.Add(key, value);
		}
		
		// contains
		public bool Contains<T>(Key key) where T : class, ValueBase
		{
			return FindDictionary<T>().ContainsKey(key);
		}

		// find
		public T Find<T>(Key key) where T : class, ValueBase
		{
			ValueBase valueBase = default(ValueBase);
			// A missing key returns null rather than throwing.
			if(!FindDictionary<T>().TryGetValue(key, out valueBase))
				return null;
			return valueBase as T;
		}

		public T Find<T>() where T : class, ValueBase
		{
			// Returns the first value in dictionary enumeration order, or null when the scope is
			// empty.
			return Values<T>().FirstOrDefault();
		}
		
		// find all with predicate
		public IEnumerable<T> FindAll<T>(Predicate<T> pred) where T : class, ValueBase
		{
			return Values<T>().Where(v => pred(v));
		}

		// remove
		public T Remove<T>(Key key) where T : class, ValueBase
		{
			Dictionary<Key, ValueBase> map = FindDictionary<T>();
			ValueBase valueBase = default(ValueBase);
			if(map.TryGetValue(key, out valueBase))
			{
				map.Remove(key);
				return valueBase as T;
			}
			return null;
		}

		public void RemoveAll<T>(Predicate<T> pred) where T : class, ValueBase
		{
			Dictionary<Key, ValueBase> map = FindDictionary<T>();
			// Matching keys are copied to an array first, because removing from a Dictionary while
			// enumerating it throws.
			foreach(Key k in map.Where((KeyValuePair<Key, ValueBase> t) => pred(t.Value as T)).Select(t => t.Key).ToArray())
				map.Remove(k);
		}
	}
}
