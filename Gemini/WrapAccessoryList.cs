/*
 * Hands the base accessory list an icon prefab assigned in the Unity inspector.
 */
namespace Gemini
{
    using UnityEngine;

    public class WrapAccessoryList : WrapAccessoryListBase
    {
        /// <summary>
        /// The prefab is serialized so it can be set in the inspector while the field stays
        /// private.
        /// </summary>
        [SerializeField]
        private WrapAccessoryIcon _iconPrefab;

        protected override Component IconPrefab
        {
            get { return this._iconPrefab; }
        }
    }
}
