/*
 * Holds three animation and particle prefabs assigned in the Unity inspector on a singleton. The
 * singleton is tagged with an asset-bundle prefab path, and each prefab is exposed through a
 * read-only property.
 */
using GeServerAgent.Model.Entity;
using UnityEngine;

namespace Gemini.Resource.Cache
{
    [Prefab("PrefabCache/AnimationPrefabCache", isAssetBundle: true)]
    public class AnimationPrefabCache : SingletonMonoBehaviour<AnimationPrefabCache>
    {
        [SerializeField]
        private GameObject advantageIconAnim;

        public GameObject AdvantageIconAnim => advantageIconAnim;

        [SerializeField]
        private GameObject newIconAnim;

        public GameObject NewIconAnim => newIconAnim;
        
        [SerializeField]
        private GameObject itemParticle;

        public GameObject ItemParticle => itemParticle;
    }
}
