using GeServerAgent.Utility;
using UnityEngine;

namespace Gemini
{
    /// <summary>Hands the server library's grid positions to the engine.</summary>
    public static class Int2Extensions
    {
        public static Vector2 toUnity(this Int2 v)
        {
            return new Vector2(v.x, v.y);
        }
    }
}
