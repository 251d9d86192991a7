/*
 * Wraps one result icon with its caption. Set moves the given icon under _iconRoot, keeping its
 * local transform values, and writes the description text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class FishingGachaResultIcon : MonoBehaviour
    {

        /// <summary>
        /// アイコンの表示位置
        /// </summary>
        [SerializeField]
        private RectTransform _iconRoot = default;

		[SerializeField]
        private Text _itemDescription = default;

        /// <summary>
        /// セット・リフレッシュする
        /// </summary>
        public void Set(RectTransform targetIcon, string description)
        {
			targetIcon.SetParent(_iconRoot, false);
            _itemDescription.text = description;
		}
    }
}
