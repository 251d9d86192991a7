/*
 * Exposes two public button references, parameter bonus and ability, set in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class HeadQuarterEffectButtonComponent : MonoBehaviour
    {
        public Button parameterBonusButton;
        public Button abilityButton;
    }
}
