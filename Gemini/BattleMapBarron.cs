using UnityEngine;

namespace Gemini
{
    /// <summary> テキストを表示する場所 </summary>
    public class BattleMapBarron : MonoBehaviour
    {
        /// <summary>TextMesh</summary>
        public TextMesh textMesh;
    }
}
