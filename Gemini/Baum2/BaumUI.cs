/*
 * Instantiates a UI prefab under a parent and finds its descendants by slash-separated path. Cache
 * walks a hierarchy once and records each object with the names of its ancestors. UIRoot resolves
 * names through the Cache on the same object. BaumUI.Instantiate calls UIRoot.Awake so that
 * lookups work right after instantiation, reading the Cache list already stored on the prefab.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Baum2
{
    public static class BaumUI
    {
        public static UIRoot Instantiate(GameObject parent, GameObject prefab)
        {
            var obj = Object.Instantiate(prefab);
            var root = obj.GetComponent<UIRoot>();
            // Sets the cache reference now, so Get can be called on the returned root at once.
            root.Awake();

            obj.transform.SetParent(parent.transform);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = Vector3.one;

            var rect = obj.GetComponent<RectTransform>();
            // Anchors at the parent's corners with a zero size delta make the rect fill its parent
            // exactly.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.anchoredPosition = Vector2.zero;
            rect.sizeDelta = Vector2.zero;

            return root;
        }
    }

    public class Cache : MonoBehaviour
    {
        [System.Serializable]
        public class CachedGameObject
        {
            public string Name;
            public GameObject GameObject;
            public string[] Path;

            public CachedGameObject(string name, GameObject go, List<string> path)
            {
                Name = name;
                GameObject = go;
                Path = path.ToArray();
                // Reversed so Path[0] is the nearest parent: for Root/Panel/Button, Button's route
                // [Root, Panel] becomes [Panel, Root].
                System.Array.Reverse(Path);
            }
        }

        [SerializeField]
        public List<CachedGameObject> List = new List<CachedGameObject>();


        public void CreateCache(Transform root, List<string> route = null)
        {
            if (route == null)
            {
                route = new List<string>();
            }

            List.Add(new CachedGameObject(root.name, root.gameObject, route));
            // Depth-first: the shared route gains this name for the children and loses it
            // afterwards, so siblings see the same ancestry; the constructor copies route before
            // it changes.
            route.Add(root.name);

            foreach (Transform child in root)
            {
                CreateCache(child, route);
            }

            route.RemoveAt(route.Count - 1);
        }

        readonly static char[] split = new char[] { '/' };

        public GameObject Get(string path)
        {
            var elements = path.Split(split);
            // Last segment first, then ancestors outward: "Panel/Button" gives [Button, Panel],
            // which matches only entries whose Path starts with Panel.
            System.Array.Reverse(elements);

            var matches = List.FindAll(c => c.Name == elements[0]);

            // Runs backwards so that RemoveAt does not skip entries.
            for (int i = matches.Count - 1; i >= 0; i--)
            {
                var cached = matches[i];
                bool finded = true;

                for (int elm = 1; elm < elements.Length; elm++)
                {
                    if (cached.Path.Length <= elm - 1 || cached.Path[elm - 1] != elements[elm])
                    {
                        finded = false;
                        break;
                    }
                }

                if (!finded)
                {
                    matches.RemoveAt(i);
                }
            }

            if (matches.Count == 0)
            {
                return null;
            }

            // When several entries match, the one cached earliest in depth-first order wins.
            return matches[0].GameObject;
        }
    }

    public class UIRoot : MonoBehaviour
    {
        Cache cache;

        public void Awake()
        {
            cache = GetComponent<Cache>();
        }

        public GameObject Get(string name)
        {
            return cache.Get(name);
        }

        public T Get<T>(string name) where T : Component
        {
            var go = cache.Get(name);
            if (go == null)
            {
                return null;
            }

            return GetComponent<T>(go);
        }

        static T GetComponent<T>(GameObject go) where T : Component
        {
            if (go == null)
            {
                return null;
            }

            return go.GetComponent<T>();
        }
    }
}
