/*
 * Stores a serialisable list of integer ids used as flags, property attributes that carry an asset
 * path, and a ScriptableObject that maps ids to names. ListFlagValues hands out ids from a counter
 * serialised with the asset, so each Add gets a new id.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Gemini
{
    [Serializable]
    public class ListFlag {
        [SerializeField] List<int> Ids = new List<int>();

        /// <summary>
        /// Add does not prevent duplicates, so Has only needs one match and Remove deletes every
        /// copy.
        /// </summary>
        public bool Has(int id) => Ids.Any(i => i == id);
        public void Add(int id) => Ids.Add(id);
        public void Remove(int id) => Ids.RemoveAll(i => i == id);
    }

    public class ListFlagAttribute : PropertyAttribute {
        public string AssetPath { get; private set; }

        public ListFlagAttribute(string assetPath) {
            AssetPath = assetPath;
        }
    }

    public class ListFlagEnumAttribute : PropertyAttribute{
        public string AssetPath { get; private set; }

        public ListFlagEnumAttribute(string assetPath) {
            AssetPath = assetPath;
        }
    }

    public class ListFlagValues : ScriptableObject {
        [Serializable]
        public class Pair {
            public int id;
            public string name;

            public Pair(int id, string name) {
                this.id = id;
                this.name = name;
            }
        }

        [SerializeField]
        [HideInInspector]
        int nextId = 0;

        [SerializeField] public List<Pair> Values = new List<Pair>();
        [SerializeField] public string Path;

        /// <summary>
        /// nextId only grows, so Add never reuses an id, even after pairs are removed from Values
        /// directly.
        /// </summary>
        public void Add(string name) => Values.Add(new Pair(nextId++, name));

        public bool Has(int id) => Values.Any(p => p.id == id);

        /// <summary>
        /// Returns the first matching pair's id or null; names are not checked for uniqueness.
        /// </summary>
        public int? Find(string name) {
            var pair = Values.FirstOrDefault(p => p.name == name);
            return pair != null ? pair.id : (int?)null;
        }
    }
}
