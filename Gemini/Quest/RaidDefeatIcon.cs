/*
 * Moves a given icon under this component's icon root and shows a text beside it, for display
 * after a raid battle is lost.
 */
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Utility;
using Gemini.Resource;
using Gemini.Resource.Cache;

namespace Gemini.Quest
{
	/// <summary>
	/// レイド戦闘敗北時用のスキルアイコン
	/// </summary>
    public class RaidDefeatIcon : MonoBehaviour
	{
        [SerializeField] RectTransform  _iconRoot;
        [SerializeField] Text           _defeatDescription;

        public void Set( RectTransform targetIcon , string description )
        {
            // Passing false keeps the icon's local position, rotation and scale instead of
            // preserving its world placement.
            targetIcon.SetParent( _iconRoot , false );

            _defeatDescription.text = description;
        }
    }
}
