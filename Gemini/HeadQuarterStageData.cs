/*
 * Asset holding the open-space sprite that HeadQuarterPlace shows for empty or under-construction
 * cells.
 */
using UnityEngine;

namespace Gemini
{
    [CreateAssetMenu(menuName = "Gemini/HeadQuarterStageData")]
    public class HeadQuarterStageData : ScriptableObject
    {
        [SerializeField]
        Sprite openSpace;

        public Sprite OpenSpace => openSpace;
    }
}
