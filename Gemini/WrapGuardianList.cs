/*
 * Supplies a serialized WrapGuardianIcon prefab as the IconPrefab the base list reads.
 */
using UnityEngine;

namespace Gemini
{
    public class WrapGuardianList : WrapGuardianListBase
    {
        [SerializeField]
        private WrapGuardianIcon _iconPrefab;

        protected override Component IconPrefab { get { return _iconPrefab; } }
    }
}
