using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// ユニット画像のレアリティ情報周りの画像表示管理
    /// </summary>
    public class UnitRarityIcon : MonoBehaviour
    {
        /// <summary>枠の画像</summary>
        public Image frameImage;

        /// <summary>背面の画像、ストロボの代わりにちょっと白くなるやつ</summary>
        public Image backImage;

        /// <summary>属性の画像</summary>
        public Image elementalIcon;

        /// <summary>ユニット画像</summary>
        public Image unitIcon;

    }
}
