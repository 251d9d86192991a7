/*
 * Holds an EmotePlayer prefab asset and returns a newly instantiated copy on each GetEmotePlayer
 * call.
 */
using UnityEngine;

namespace Gemini
{
    [CreateAssetMenu(menuName = "Gemini/EmotePlayer")]
    public class EmotePlayerSet : ScriptableObject
    {
        [SerializeField]
        private EmotePlayer emotePlayer;

        public EmotePlayer GetEmotePlayer()
        {
            return GameObject.Instantiate(emotePlayer);
        }
    }
}
