using UnityEngine;

namespace Gemini
{
    //------------------------------------------------------
    // ターン制バトル用 デバッグコンポーネント
    //------------------------------------------------------
    public class BattleDebugComponent : MonoBehaviour
    {
    }
}
