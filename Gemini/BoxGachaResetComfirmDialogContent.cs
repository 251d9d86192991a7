/*
 * An empty MonoBehaviour with no fields or methods, so it adds no behaviour.
 */
using UnityEngine;

namespace Gemini
{
    public class BoxGachaResetComfirmDialogContent : MonoBehaviour
    {
    }
}
