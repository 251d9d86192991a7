/*
 * Editor-created asset that holds two materials, a trail curve prefab and a default hit SE
 * setting, filled in the inspector.
 */
using UnityEngine;

namespace Gemini
{
    
    [CreateAssetMenu(menuName = "Gemini/ActionEffectPlayerResource")]
    public class ActionEffectPlayerResource : ScriptableObject
    {
        public Material alphaMaterial;
        public Material addAlphaMaterial;
        public GameObject trailCurvePrefab;
        public AedDefaultHitSe defaultHitSe;
    }
}
