/*
 * Gives WrapUnitListBase the serialized WrapUnitIcon prefab as its icon prefab.
 */
using UnityEngine;

namespace Gemini
{
    public class WrapUnitList : WrapUnitListBase
    {
        // ユニットリストはWrapUnitIconを使う
        [SerializeField] private WrapUnitIcon _iconPrefab;
        protected override Component IconPrefab => _iconPrefab;
    }
}
