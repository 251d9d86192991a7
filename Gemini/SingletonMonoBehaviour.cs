/*
 * The Instance getter gives each subclass T a single instance, found or made only when first asked
 * for. It tries the cached field first, then searches the scene, then makes a new object from the
 * prefab named by PrefabAttribute, or else an empty GameObject named after T.
 */
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// シーンに一つだけ存在するコンポーネントのベース。
    /// シーンになければ PrefabAttribute の名前で Resources から生成し、無ければ空の GameObject に付ける。
    /// Persistent なものはシーン遷移で破棄されない。
    /// </summary>
    public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        /// <summary>
        /// There is one cache for each closed type T. A destroyed Unity object compares equal to
        /// null, so after that happens the getter searches for or creates the instance again.
        /// </summary>
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    // FindObjectOfType looks only at active objects, so an inactive instance in
                    // the scene is not found and a second one gets created.
                    instance = (T)FindObjectOfType(typeof(T));
                }

                if (instance == null)
                {
                    var attribute = (PrefabAttribute)System.Attribute.GetCustomAttribute(typeof(T), typeof(PrefabAttribute));
                    var prefab = attribute != null ? Resources.Load<GameObject>(attribute.Name) : null;
                    var gameObject = prefab != null ? Instantiate(prefab) : new GameObject(typeof(T).Name);
                    instance = gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();
                    if (attribute != null && attribute.Persistent)
                    {
                        DontDestroyOnLoad(gameObject);
                    }
                }

                return instance;
            }
        }
    }
}
