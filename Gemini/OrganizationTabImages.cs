/*
 * Stores the organization tab sprites as an asset and exposes the serialized array itself through
 * Sprites. A new instance starts with seven null slots.
 */
using UnityEngine;

namespace Gemini
{
    /// <summary>編成タブ画像</summary>
    [CreateAssetMenu(menuName = "Gemini/OrganizationTabImages")]
    public class OrganizationTabImages : ScriptableObject
    {
        public Sprite[] Sprites { get { return sprites; } }

        /// <summary>編成タブ画像</summary>
        [SerializeField]
        private Sprite[] sprites = new Sprite[7];
    }
}
