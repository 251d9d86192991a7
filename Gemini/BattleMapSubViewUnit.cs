/*
 * Shows one unit group's marker on the mini-map; Initialize stores the group so BattleMapSubView
 * can read its position and alive state every frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class BattleMapSubViewUnit : MonoBehaviour
    {
        [SerializeField] private Image image;

        public RectTransform rectTransform => image.rectTransform;

        public BattleMapUnitGroup UnitGroup { get; private set; }

        public void Initialize(BattleMapUnitGroup unitGroup, Vector2 position, Sprite sprite)
        {
            UnitGroup = unitGroup;
            image.sprite = sprite;
            // Resized to the sprite's native size before it is positioned.
            image.SetNativeSize();
            rectTransform.anchoredPosition = position;
        }
    }
}
