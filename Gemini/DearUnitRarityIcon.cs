/*
 * Rarity icon variant that adds affection-related parts: an icon button, a heart gauge image, a
 * numeric affection text and a NEW marker.
 */
using GeServerAgent.Model.Service;
using GeServerAgent.Security;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// 親愛度周りのある UnitRarityIcon。
    /// </summary>
    public class DearUnitRarityIcon : UnitRarityIcon
    {
        // アイコンボタン
        [SerializeField]
        private Button iconButton = null;
        /// <summary>
        /// The parts are set in the inspector and exposed read-only, so callers drive their
        /// content.
        /// </summary>
        public Button IconButton { get { return iconButton; } }

        // ハートゲージ
        [SerializeField]
        private Image dearGauge = null;
        public Image DearGauge { get { return dearGauge; } }

        /// <summary>
        /// Maximum height value, defaulting to 57, that can be changed in the inspector and is
        /// exposed read-only to callers.
        /// </summary>
        [SerializeField]
        private float dearHeightMax = 57.0f;
        public float DearHeightMax { get { return dearHeightMax; } }

        // 親愛度(数字表示)
        [SerializeField]
        private Text dearValueText = null;
        public Text DearValueText { get { return dearValueText; } }

        // NEWアイコン
        [SerializeField]
        private GameObject newIcon = null;
        public GameObject NewIcon { get { return newIcon; } }
    }
}
