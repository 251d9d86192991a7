/*
 * Exposes an integer set in the inspector as a read-only value.
 */
using UnityEngine;

namespace Gemini
{
    public class ToggleValue : MonoBehaviour
    {
        public int Number => number;

        [SerializeField] private int number;
    }
}
