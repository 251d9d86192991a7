/*
 * ScriptableObject lookup table from status effect subtype to its icon and text sprites.
 */
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using UnityEngine;

namespace Gemini
{
    public class BattleStatusEffectIconSet : ScriptableObject
    {
        [System.Serializable]
        public class Icon
        {
            public BattleStatusEffectSubType type;
            public Sprite sprite;
            public Sprite textSprite;
        }

        [SerializeField] private List<Icon> icons;

        /// <summary>
        /// Returns the first entry with a matching type, or null if none matches.
        /// </summary>
        public Icon GetIcon(BattleStatusEffectSubType type) =>
            icons.FirstOrDefault(i => i.type == type);
    }
}
