/*
 * Defines an asset that lists the prefabs a scene loads for its model, logic, world and view
 * parts, together with the group or order each world and view prefab is placed in. It also holds a
 * scene flag, a cache loader, a transition type and the initial view layer flag text.
 */
namespace Gemini
{
    using System.Collections.Generic;
    using System.Linq;

    using UnityEngine;

    [CreateAssetMenu(menuName = "Gemini/LoaderData")]
    public class LoaderData : ScriptableObject
    {
        [SerializeField]
        private SceneFlag flag;
        public SceneFlag Flag => this.flag;

        [SerializeField]
        public List<GameObject> modelComponents;

        [SerializeField]
        public List<GameObject> logicComponents;

        [SerializeField]
        public List<WorldComponent> worldComponents;
        [System.Serializable]
        public class WorldComponent
        {
            public GameObject prefab;
            public SceneWorld.Group group;
        }

        [SerializeField]
        public List<ViewComponent> viewComponents;
        [System.Serializable]
        public class ViewComponent
        {
            public GameObject prefab;
            public SceneView.Order order;
        }

        [SerializeField]
        [ListFlagEnum("ViewLayerFlagValues")]
        public string initialViewLayerFlag;

        /// <summary>
        /// Gathers prefab names from all four lists, skipping null entries and world or view
        /// entries that have no prefab. The set keeps one copy of a name shared by several lists,
        /// so a prefab named A in both the model and logic lists yields a single entry.
        /// </summary>
        public HashSet<string> GetLayerNameSet()
        {
            HashSet<string> result = new HashSet<string>();
            result.UnionWith(this.modelComponents.Where(c => c != null).Select(c => c.name));
            result.UnionWith(this.logicComponents.Where(c => c != null).Select(c => c.name));
            result.UnionWith(this.worldComponents.Where(c => c != null && c.prefab != null).Select(c => c.prefab.name));
            result.UnionWith(this.viewComponents.Where(c => c != null && c.prefab != null).Select(c => c.prefab.name));

            return result;
        }

        [SerializeField]
        public CacheLoader cacheLoader;

        public enum TransitionType
        {
            DiffLoad,
            CacheLoad,
            NoLoad,
        }

        [SerializeField]
        public TransitionType transitionType;
    }
}
