/*
 * Component helpers for GameObjects: get a component or add it when absent, and collect child
 * components while dropping any that sit on the object itself.
 */
using System.Linq;
using UnityEngine;

namespace Gemini
{
    public static class GameObjectExtensions
    {
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            var component = gameObject.GetComponent<T>();
            if (component == null)
            {
                component = gameObject.AddComponent<T>();
            }
            return component;
        }

        public static T[] GetComponentsInChildrenWithoutSelf<T>(this GameObject self) where T : Component
            => self.GetComponentsInChildren<T>().Where(c => self != c.gameObject).ToArray();
    }
}
