/*
 * Empty MonoBehaviour component with no fields or behavior.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;

using UnityEngine;

namespace Gemini
{
    public class HomeDebugComponent : MonoBehaviour
    {
    }
}
